/*
 * Runs a paged magazine search against the remote search interface and exposes the results as an
 * observable list of Magazine models. Load builds the request URL and starts a string download.
 * When it completes, the XML reply is parsed into the list, cover downloads are queued, and
 * OnCompleteEvent reports success with the total page count. Each cover starts as a local
 * placeholder and is swapped in place as its download finishes, so a bound view updates item by
 * item. Calling Load again stops pending cover downloads and empties the list first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Assist.Event;
using Assist;
using QUAVERIA.Phone.BLLib.Config;
using Assist.Net;
using Assist.Model;
using System.Windows.Media.Imaging;
using QUAVERIA.Phone.BLLib.DataModel;
using System.Collections.ObjectModel;

namespace QUAVERIA.Phone.BLLib.Data
{
    public class Search : iCompleteEvent
    {
        StringLoader objStrLoader;
        ImagesLoader ImgsLoader;
        /// <summary>
        /// Page size from the last Load, kept for the page count computed when the reply arrives.
        /// </summary>
        int m_MagListPageRowCount;
        public ObservableCollection<Magazine> MagModelList { get; set; }
        public Search()
        {
            MagModelList = new ObservableCollection<Magazine>();
            objStrLoader = new StringLoader();
            objStrLoader.OnCompleteEvent += new CompleteEventHander(objStrLoader_OnCompleteEvent);
           
            ImgsLoader = new ImagesLoader();
            ImgsLoader.OnOneCompleteEvent += new ImagesLoader.OneCompleteEvent(ImgsLoader_OnOneCompleteEvent);

        }
        #region 搜索结果加载完成事件
        /// <summary>
        /// 搜索结果加载完成事件 
        /// </summary>
        public event CompleteEventHander OnCompleteEvent;
        /// <summary>
        /// Subscribers read the page count from the argument dictionary under the key PageCount; it
        /// is 0 on failure.
        /// </summary>
        private void Event_OnCompleteEvent(bool Success,int PageCount)
        {
            iCompleteEventArgs _arg = new iCompleteEventArgs();
            _arg.SetDicContent("PageCount", PageCount);
            _arg.Success = Success;
            if (OnCompleteEvent != null)
            {
                OnCompleteEvent(this, _arg);
            }
        }
        #endregion
        #region 推荐搜索+搜索
        /// <summary>
        /// 加载搜索结果
        /// </summary>
        /// <param name="InterfaceUrlRoot"></param>
        /// <param name="UrlParameter"></param>
        /// <param name="CurrentPageIndex"></param>
        /// <param name="MagListPageRowCount"></param>
        /// <param name="KeyWord"></param>
        /// <param name="QueryType"></param>
        public void Load(string InterfaceUrlRoot, string UrlParameter, int CurrentPageIndex, int MagListPageRowCount, string KeyWord, int QueryType)
        {
            // The keyword is URL-encoded here, so callers pass it raw.
            KeyWord = System.Net.HttpUtility.UrlEncode(KeyWord);
            ImgsLoader.Stop();
            this.MagModelList.Clear();
            m_MagListPageRowCount = MagListPageRowCount;
            // pageindex carries the offset of the first row, not the page number: page 2 with 10
            // rows per page sends pageindex=20 and pagesize=10.
            string url = InterfaceUrlRoot + "/DataService/interface/andrd_search.jsp" + UrlParameter + string.Format("&sid=1&pageindex={0}&pagesize={1}&keyword={2}&type={3}", CurrentPageIndex * MagListPageRowCount, MagListPageRowCount, KeyWord, QueryType);
            Debug.TraceFormat("调用搜索接口Url={0}", url);
            objStrLoader.Load(url, false, 3, "Temp");
        }
        void objStrLoader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            if (e.Success)
            {
                try
                {
                    System.Xml.Linq.XDocument xml = System.Xml.Linq.XDocument.Parse(e.StrContent);
                    // The list is filled before the count attribute is read, so a reply without a
                    // valid count still leaves its items in the list while failure is reported.
                    Bind_MagList(xml.Element("maglist"));
                    
                    int MagCount = Int32.Parse(xml.Element("maglist").Attribute("count").Value);
                    // Pages round up: a count of 23 with 10 rows per page gives Ceiling(2.3) = 3.
                    Event_OnCompleteEvent(true, (int)Math.Ceiling(Convert.ToDouble(MagCount) / m_MagListPageRowCount));
                }
                catch
                {
                    // Any parse or binding error, including a missing element or attribute, is
                    // reported as failure with zero pages.
                    Event_OnCompleteEvent(false, 0);

                }
            }
            else
            {
                Event_OnCompleteEvent(false,0);
            }

        }
        /// <summary>
        /// 绑定杂志列表
        /// </summary>
        private void Bind_MagList(XElement XE)
        {
            int indexer = 0;
            // Each child node is cast to XElement, so a text or comment node among the items
            // throws and the caller reports failure.
            foreach (var item in XE.Nodes())
            {
                XElement n = (XElement)item;
                Magazine mag = new Magazine();
                mag.MagID = Int32.Parse(n.Attribute("vmagid").Value);
                mag.MagCoverUrl = n.Attribute("simg").Value;
                mag.MagCover = new BitmapImage(new Uri("/Res/ArtBack.jpg", UriKind.Relative));
                mag.MagName = n.Attribute("brandname").Value;
                mag.ISSN = n.Attribute("caption").Value;
                // Descriptions longer than 42 characters keep their first 42 plus an ellipsis;
                // shorter ones are kept whole.
                mag.Summary = n.Attribute("desc").Value.Length > 42 ? n.Attribute("desc").Value.Substring(0, 42) + "…" : n.Attribute("desc").Value;
                mag.Level = n.Attribute("level").Value;
                mag.ArticleID = n.Attribute("articleid").Value;
                ImgsLoader.AddUrlTask(mag.MagCoverUrl, "Index");
                this.MagModelList.Add(mag);
                indexer++;
            }
            ImgsLoader.BeginLoad("/Temp");
        }

        void ImgsLoader_OnOneCompleteEvent(bool Success, ImagesLoader Sender, int Index, BitmapImage Image)
        {
            // Index is used as a position in MagModelList, where Bind_MagList queued one cover per
            // item in list order; negative indexes are ignored.
            if (Index >= 0)
            {
                this.MagModelList[Index].MagCover = Image;
            }
        }
        #endregion

    }
}
