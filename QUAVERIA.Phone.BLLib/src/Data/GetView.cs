/*
 * Loads the detail view of one magazine from a single getView response: its basic info, a brief
 * summary and a list of related magazines. Get downloads the XML with a StringLoader.
 * loader_OnCompleteEvent parses it, fills MagInfo and RelativeMagList and then downloads the main
 * cover; on that path only ImgLoader_OnCompleteEvent raises the event, so listeners hear back
 * after the cover attempt. Related covers load separately through an ImagesLoader and are copied
 * in when all finish, without raising any event; MagInfo is one object reused across calls, so
 * each Get overwrites the fields of the last.
 */
using System;
using QUAVERIA.Phone.BLLib.DataModel;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using Assist.Net;
using Assist.Event;
using Assist.Text;
namespace QUAVERIA.Phone.BLLib.Data
{
    /// <summary>
    /// 杂志详细信息取得类
    /// </summary>
    public class GetView:iCompleteEvent
    {
        #region 事件实现代码 勿删
        /// <summary>
        /// Raised once per Get: with false and a message when the download, the parse or the result
        /// check fails, otherwise with the cover download's success flag.
        /// </summary>
        public event Assist.Event.CompleteEventHander OnCompleteEvent;
        private void Event_OnCompleteEvent(bool Success)
        {
            Assist.Event.iCompleteEventArgs oArgs = new Assist.Event.iCompleteEventArgs();
            oArgs.Success = Success;
            if (OnCompleteEvent != null)
                OnCompleteEvent(this, oArgs);
        }
        private void Event_OnCompleteEvent(bool Success, string Message)
        {
            Assist.Event.iCompleteEventArgs oArgs = new Assist.Event.iCompleteEventArgs();
            oArgs.Success = Success;
            oArgs.StrContent = Message;
            if (OnCompleteEvent != null)
                OnCompleteEvent(this, oArgs);
        }
        #endregion

        #region 属性
        /// <summary>
        /// 杂志基本信息
        /// </summary>
        public QUAVERIA.Phone.BLLib.DataModel.Magazine MagInfo { get; set; }

        /// <summary>
        /// 相关杂志列表
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<QUAVERIA.Phone.BLLib.DataModel.Magazine> RelativeMagList { get; set; }
        #endregion


        private string InterfaceUrl;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="InterfaceUrlRoot">服务器根路径,不带结尾的"/"</param>
        /// <param name="UrlParameter">其他固定参数，打开时确认当地IP，用于发送数据统计</param>
        public GetView(string InterfaceUrlRoot, string UrlParameter)
        {
            // The URL keeps a {0} placeholder that Get fills with the magazine ID through
            // string.Format.
            InterfaceUrl = InterfaceUrlRoot + "/DataService/interface/getView.jsp" + UrlParameter + "&vmagid={0}" + "&pid=1";
            MagInfo = new Magazine();
            RelativeMagList = new ObservableCollection<Magazine>();
        }

        /// <summary>
        /// 获取杂志基本信息
        /// </summary>
        /// <param name="MagID"></param>
        public void Get(int MagID)
        {
            // For MagID 123 this gives a URL ending in &vmagid=123&pid=1.
            string MagInfoURl = string.Format(InterfaceUrl, MagID);
            Assist.Debug.TraceFormat("获取杂志基本信息,url={0}", MagInfoURl);

            loader = new StringLoader();
            loader.OnCompleteEvent+=new CompleteEventHander(loader_OnCompleteEvent);
            // The second argument is true when NetworkStatus reports no network. "/Mag/" plus the
            // ID is the same folder key later used for this magazine's cover.
            loader.Load(MagInfoURl, !NetworkStatus.HasNetwork, 3, "/Mag/" + MagID, "sid");
        }
        StringLoader loader;

        /// <summary>
        /// 获取杂志基本信息数据加载完成
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="e"></param>
        private void loader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            // Each Get call creates a fresh loader; the handler is taken off the loader that
            // answered, so a second Get before completion still gets its own answer.
            ((StringLoader)Sender).OnCompleteEvent-=new CompleteEventHander(loader_OnCompleteEvent);
            loader = null;
            XElement XE = null;
            if (e.Success)//数据正常获得
            {
                // Content that is not XML or lacks wml/card is reported like a failed download.
                try
                {
                    XDocument XDoc = XDocument.Parse(e.StrContent);
                    XE=XDoc.Element("wml").Element("card");
                }
                catch (Exception) { }
            }
            if (XE != null)
            {
                // A result of "0" means the magazine exists; any other value is reported as
                // missing or offline.
                if (XE.Attribute("result").Value == "0")//成功取得数据
                {
                    BindMagInfo(XE.Element("magazine"));
                    BindSummary(XE.Element("brief"));
                    BindRelative(XE.Element("relative"));
                    //获取杂志封面

                    ImgLoader = new ImageLoader();
                    ImgLoader.OnCompleteEvent += new CompleteEventHander(ImgLoader_OnCompleteEvent);
                    // MagCoverUrl and MagID are set by BindMagInfo above, so this load must come
                    // after it.
                    ImgLoader.Load(MagInfo.MagCoverUrl, -1, 3, "/Mag/" + MagInfo.MagID);
                }
                else
                    Event_OnCompleteEvent(false, "杂志不存在或已经下线");
            }
            else
                Event_OnCompleteEvent(false, "无法获取杂志基本信息，请检查网络");

        }

        ImageLoader ImgLoader;
        private void ImgLoader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            ((ImageLoader)Sender).OnCompleteEvent -= new CompleteEventHander(ImgLoader_OnCompleteEvent);

            if (e.Success)
                MagInfo.MagCover = e.ObjContent as System.Windows.Media.Imaging.BitmapImage;

            ImgLoader = null;
            // The event reports the cover download's outcome: when the cover fails, MagInfo is
            // still filled but listeners see Success false.
            Event_OnCompleteEvent(e.Success);
        }

        /// <summary>
        /// 绑定杂志基本信息
        /// </summary>
        /// <param name="e"></param>
        private void BindMagInfo(XElement e)
        {
            MagInfo.MagID =Convert.ToInt32(e.Attribute("vmagid").Value);
            MagInfo.ISSN = e.Attribute("caption").Value;
            MagInfo.MagCoverUrl = e.Attribute("img").Value;
            // Several fields are stored with display labels already prefixed, so MagInfo holds
            // ready-to-show text rather than raw values.
            MagInfo.ChannleName = "杂志类别: " + e.Attribute("nodename").Value;
            // The brand name goes through StringHelp.SubString with 30, whereas BindRelative keeps
            // related brand names whole.
            MagInfo.MagName = StringHelp.SubString(e.Attribute("brandname").Value, 30);
            MagInfo.Size = "杂志大小: " + e.Attribute("size").Value;
            MagInfo.OnlineDate = "上线日期: " + e.Attribute("date").Value;
            MagInfo.PV = "观看次数: " + e.Attribute("pv").Value + "次";

            MagInfo.Level = e.Attribute("level").Value;
        }

        /// <summary>
        /// 绑定简介
        /// </summary>
        /// <param name="e"></param>
        private void BindSummary(XElement e)
        {
            // XElement.Value is the concatenated text of all descendant text nodes, so markup
            // inside brief is flattened.
            MagInfo.Summary = e.Value;
        }

        /// <summary>
        /// 绑定相关杂志
        /// </summary>
        /// <param name="e"></param>
        private void BindRelative(XElement e)
        {
            // Cleared before refilling; covers from an earlier call's image loader are ignored
            // once this loader replaces it.
            RelativeMagList.Clear();

            // A new ImagesLoader is created on each call and stored in objImgsLoader, so the
            // completion handler can tell the current loader from older ones.
            objImgsLoader = new ImagesLoader();
            objImgsLoader.OnCompleteEvent += new CompleteEventHander(ObjImagesLoader_OnCompleteEvent);

            foreach (XNode xNode in e.Nodes())
            {
                XElement Xe = xNode as XElement;

                Magazine Mag = new Magazine();
                Mag.MagID = Convert.ToInt32(Xe.Attribute("vmagid").Value);
                Mag.ISSN = Xe.Attribute("caption").Value;
                Mag.MagCoverUrl = Xe.Attribute("simg").Value;
                Mag.MagName = Xe.Attribute("brandname").Value;
                Mag.Level = Xe.Attribute("level").Value;
                // Related descriptions are cut at 35 characters with ".." appended, so a
                // 40-character text shows its first 35 characters plus the two dots.
                Mag.Summary = Xe.Attribute("desc").Value.Length > 35 ? Xe.Attribute("desc").Value.Substring(0, 35) + ".." : Xe.Attribute("desc").Value;

                objImgsLoader.AddUrlTask(Mag.MagCoverUrl, "Index");
                RelativeMagList.Add(Mag);
            }
            objImgsLoader.BeginLoad("/Temp");
        }

        ImagesLoader objImgsLoader;
        private void ObjImagesLoader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            ImagesLoader objImgLoader = Sender as ImagesLoader;
            // A loader replaced by a later BindRelative is ignored, so its images never land in
            // the refilled list.
            if (objImgLoader != objImgsLoader)
                return;

            for (int i = 0; i < objImgLoader.ImgSourceList.Count; i++)
            {
                // Images are copied by position, which relies on AddUrlTask order matching
                // RelativeMagList order.
                RelativeMagList[i].MagCover = objImgLoader.ImgSourceList[i].Image;
            }
        }

    }
}
