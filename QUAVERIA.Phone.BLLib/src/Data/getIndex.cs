/*
 * Loads the home page feed and fills four observable lists for the views: picks, new magazines,
 * rankings and channels. loadData requests the feed, reading the local copy first when asked to or
 * when offline. The reply handler parses the homepage element and binds each section in turn on
 * the UI dispatcher. The new-magazine and ranking binds also start image loads whose results are
 * written back to the matching items by index. Completion is reported once, through the countdown
 * that CallOnComplete keeps in LoadingEventLevel.
 */
using System.Windows;
using System.Xml.Linq;
using System.Text;

using System.Collections.ObjectModel;

using QUAVERIA.Phone.BLLib.DataModel;

using Assist;
using Assist.Data;
using Assist.Net;
using Assist.Event;

namespace QUAVERIA.Phone.BLLib.Data
{
    /// <summary>
    /// 首页初始化
    /// </summary>
    public class getIndex: iCompleteEvent
    {
        //完成事件实现
        public event CompleteEventHander OnCompleteEvent;
        //加载事件级数
        private int LoadingEventLevel;

        /// <summary>
        /// Each part that finishes lowers the counter and the event fires only once it reaches
        /// zero; any failure forces it to zero at once. Reports after that are ignored.
        /// </summary>
        private void CallOnComplete(bool _Success)
        {
            // Trace with the level at 2: the first success report leaves 1 and raises nothing, the
            // second reaches 0 and raises the event with Success true, and any later report
            // returns here at once.
            if (LoadingEventLevel <= 0)
                return;
            LoadingEventLevel--;

            if (!_Success)
            {
                LoadingEventLevel = 0;
            }

            if (LoadingEventLevel <= 0)
            {
                iCompleteEventArgs cea = new iCompleteEventArgs();
                cea.Success = _Success;
                if (OnCompleteEvent != null)
                {
                    OnCompleteEvent(this, cea);
                }
            }
        }

        public ObservableCollection<Magazine> refiningList = new ObservableCollection<Magazine>();
        public ObservableCollection<Magazine> newmagList = new ObservableCollection<Magazine>();
        public ObservableCollection<Magazine> TopMagList = new ObservableCollection<Magazine>();

        public ObservableCollection<NodeModel> NodeList = new ObservableCollection<NodeModel>();

        private string InterfaceUrl;
        public getIndex(string InterfaceUrlRoot, string UrlParameter)
        {
            InterfaceUrl = InterfaceUrlRoot + "/DataService/interface/getIndex.jsp" + UrlParameter;
            // loadData replaces this value with 2 before any report can arrive.
            LoadingEventLevel = 3;
        }

        public void loadData(bool LocalFirst)
        {
            // The two reports of the bind block are awaited; the image loaders report later and
            // are ignored, so the event fires once, as soon as the lists are bound.
            LoadingEventLevel = 2;
            StringLoader objLoader = new StringLoader();
            objLoader.OnCompleteEvent += new CompleteEventHander(objLoader_OnCompleteEvent);
            Debug.TraceFormat("首页下载url={0}", InterfaceUrl);
            // A missing network forces the local path, so a LocalFirst of false becomes true when
            // offline.
            if (!LocalFirst) LocalFirst = !NetworkStatus.HasNetwork;
            objLoader.Load(InterfaceUrl, LocalFirst, 3, "Temp", "sid");
        }

        private void objLoader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            XElement MainMag = null;
            if (e.Success)
            {
                try
                {
                    XDocument xdocIndex = XDocument.Parse(e.StrContent);
                    MainMag = xdocIndex.Element("homepage");
                }
                catch (System.Exception) { }
            }
            // A reply that is not XML or has no homepage is reported as a failure.
            if (MainMag != null)
            {

                //Bind data to views
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    // Binding goes through the dispatcher because views observe these collections.
                    // Each section element must be present, since the binders iterate its children
                    // directly.
                    Bind_refining(MainMag.Element("refining"));
                    // This first report, made after the picks are bound, moves the count from 2 to
                    // 1; e.Success is always true on this path.
                    CallOnComplete(e.Success);
                    Bind_newmag(MainMag.Element("newmag"));
                    
                    Bind_TopMag(MainMag.Element("ranging"));
                    Bind_Channellist(MainMag.Element("channellist"));
                    // The second report, made with all four lists bound, brings the count to 0 and
                    // raises completion.
                    CallOnComplete(e.Success);
                });
            }
            else
            {
                CallOnComplete(false);
            }
        }

        //加载频道列表
        private void Bind_Channellist(XElement XeData)
        {
            NodeList.Clear();

            foreach (XNode node in XeData.Nodes())
            {
                XElement xeChannel = (XElement)node;


                NodeModel nm=new NodeModel();

                nm.NodeID = int.Parse(xeChannel.Attribute("channelid").Value);
                nm.NodeName = xeChannel.Attribute("caption").Value;

                int tagCount = 3;
                StringBuilder tagSummary=new StringBuilder();

                foreach (XNode nodeBrand in xeChannel.Element("brandlist").Nodes())
                {
                    XElement xeBrand = (XElement)nodeBrand;

                    // At most three brand captions go into the summary, because the check comes
                    // before the append and stops the loop on the fourth.
                    if(tagCount<1) break;

                    tagSummary.Append("、"+ xeBrand.Attribute("caption").Value);

                    tagCount--;
                }
                
                if(tagSummary.Length>1)
                {
                    // Each caption is prefixed with "、", so Substring(1) drops the leading one.
                    // Brands A, B, C and D give "、A、B、C" and then "A、B、C…". A channel with no
                    // brands gets an empty summary.
                    nm.Summary=tagSummary.ToString().Substring(1)+"…";
                }
                else
                {
                    nm.Summary=string.Empty;
                }

                NodeList.Add(nm);
            }
        }
        
        //绑定精选
        private void Bind_refining(XElement XeData)
        {
            refiningList.Clear();

            // At most eight picks are kept, because the decrement after each add stops the loop
            // once eight are in.
            int intCount = 8;

            foreach (XNode node in XeData.Nodes())
            {
                XElement xeItem = (XElement)node;

                Magazine mg = new Magazine();

                mg.MagID = int.Parse(xeItem.Attribute("vmagid").Value);
                mg.MagName = xeItem.Attribute("brandname").Value;
                mg.ISSN = xeItem.Attribute("caption").Value;
                mg.MagCoverUrl = xeItem.Attribute("simg").Value;

                refiningList.Add(mg);

                if ((--intCount) == 0) break;
            }
        }

        //绑定最新杂志
        private void Bind_newmag(XElement XeData)
        {
            newmagList.Clear();

            // Keeps up to ten new magazines, and every kept item also queues its cover URL, so the
            // image tasks line up with list positions.
            int intCount = 10;

            ImagesLoader iml = new ImagesLoader();
            iml.OnCompleteEvent += new CompleteEventHander(objImagesNewmagLoader_OnCompleteEvent);


            foreach (XNode node in XeData.Nodes())
            {
                XElement xeItem = (XElement)node;

                Magazine mg = new Magazine();

                mg.MagID = int.Parse(xeItem.Attribute("vmagid").Value);
                mg.ChannleName = "杂志分类：" + xeItem.Attribute("nodename").Value;
                mg.OnlineDate = "上架时间：" + xeItem.Attribute("date").Value;
                mg.MagName = xeItem.Attribute("brandname").Value;
                mg.ISSN = xeItem.Attribute("caption").Value;
                mg.MagCoverUrl = xeItem.Attribute("simg").Value;

                // URLs are queued in the same order as the items are added, which the completion
                // handler relies on to pair image i with newmagList[i].
                iml.AddUrlTask(xeItem.Attribute("simg").Value,"Index");

                newmagList.Add(mg);

                if ((--intCount) == 0) break;
            }

            //开始加载
            iml.BeginLoad("/Temp");

        }

        private void objImagesNewmagLoader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            ImagesLoader objLoader = (ImagesLoader)Sender;

            for (int i = 0; i < objLoader.ImgSourceList.Count; i++)
            {
                // Images are matched by index, and the loop is bounded by the loader's count
                // rather than the list's.
                newmagList[i].MagCover = objLoader.ImgSourceList[i].Image;
            }

            CallOnComplete(e.Success);
        }

        //绑定杂志排行榜
        private void Bind_TopMag(XElement XeData)
        {
            TopMagList.Clear();

            // Applies the same ten-item cap and image pairing as the new-magazine list to the
            // ranking section.
            int intCount = 10;

            ImagesLoader iml = new ImagesLoader();
            iml.OnCompleteEvent += new CompleteEventHander(objImagesLoader_OnCompleteEvent);


            foreach (XNode node in XeData.Nodes())
            {
                XElement xeItem = (XElement)node;

                Magazine mg = new Magazine();

                mg.MagID = int.Parse(xeItem.Attribute("vmagid").Value);
                mg.ChannleName = "杂志分类：" + xeItem.Attribute("nodename").Value;
                mg.OnlineDate = "上架时间：" + xeItem.Attribute("date").Value;
                mg.MagName = xeItem.Attribute("brandname").Value;
                mg.ISSN = xeItem.Attribute("caption").Value;
                mg.MagCoverUrl = xeItem.Attribute("simg").Value;

                iml.AddUrlTask(xeItem.Attribute("simg").Value, "Index");

                TopMagList.Add(mg);

                if ((--intCount) == 0) break;
            }

            //开始加载
            iml.BeginLoad("/Temp");
        }

        private void objImagesLoader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {

                ImagesLoader objLoader = (ImagesLoader)Sender;

                for (int i = 0; i < objLoader.ImgSourceList.Count; i++)
                {
                    // Index i here is position i in TopMagList, in the order the URLs were queued
                    // in Bind_TopMag.
                    TopMagList[i].MagCover = objLoader.ImgSourceList[i].Image;
                }

                CallOnComplete(e.Success);
            
        }    
    }
}
