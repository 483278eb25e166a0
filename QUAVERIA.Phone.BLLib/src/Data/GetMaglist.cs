/*
 * Fetches one page of magazines from the getMaglist service and exposes it as an observable list
 * for binding. Load cancels pending cover downloads, clears the list and has the base class
 * download the page. BindToList then parses the wml/card/maglist XML, fills MagModelList with
 * placeholder covers, queues each real cover in the shared ImagesLoader and raises the completion
 * event with a page count. As each cover arrives, ImgsLoader_OnOneCompleteEvent replaces the
 * placeholder at the same list position, so queue order must match list order.
 */
using System;
using QUAVERIA.Phone.BLLib.DataModel;
using System.Collections.ObjectModel;
using Assist.Net;
using System.Xml.Linq;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
namespace QUAVERIA.Phone.BLLib.Data
{
    /// <summary>
    /// 取得杂志列表的方法类
    /// </summary>
    public class GetMaglist:Assist.Data.DataListBase
    {
        /// <summary>
        /// One loader lives as long as this object, and its per-image event is wired once in the
        /// constructor; Load stops it before reusing it for a new page.
        /// </summary>
        private ImagesLoader ImgsLoader;

        #region 属性
        /// <summary>
        /// 杂志实体列表
        /// </summary>
        public ObservableCollection<Magazine> MagModelList { get; set; }
        
        #endregion

        /// <summary>
        /// 构造函数，加载数据
        /// </summary>
        /// <param name="InterfaceUrlRoot">web地址</param>
        /// <param name="UrlParameter">固定url参数</param>
        public GetMaglist(string InterfaceUrlRoot, string UrlParameter)
            :base(InterfaceUrlRoot, "/DataService/interface/getMaglist.jsp", UrlParameter, "sid")
        {
            MagModelList =new ObservableCollection<Magazine>();
            ImgsLoader = new ImagesLoader();//将封面加载器定义在此解决问题：从其他类同时访问此类时错误
            ImgsLoader.OnOneCompleteEvent += new ImagesLoader.OneCompleteEvent(ImgsLoader_OnOneCompleteEvent);//取得1张图片后直接绑定
        }

        /// <summary>
        /// Rows per page. Each Load overwrites it, and it later serves as the divisor for the page
        /// count; the value 20 applies only if a count is reported before any Load.
        /// </summary>
        private int m_MagListPageRowCount = 20;
        /// <summary>
        /// 获取杂志列表
        /// </summary>
        /// <param name="BrandID">品牌编号(导航栏传入)</param>
        /// <param name="CurrentPageIndex">当前翻页</param>
        /// <param name="MagListPageRowCount">每页排列杂志个数(后台传入)</param>
        public void Load(int BrandID, int CurrentPageIndex, int MagListPageRowCount)
        {
            ImgsLoader.Stop();//取消前一次的图片队列
            MagModelList.Clear();
            m_MagListPageRowCount = MagListPageRowCount;
            // pageindex carries a row offset, not a page number: page 2 with 20 rows per page
            // sends pageindex=40&pagesize=20.
            string InterFacePageUrl = InterfaceUrl + string.Format("&brandid={0}&pageindex={1}&pagesize={2}", BrandID, CurrentPageIndex * MagListPageRowCount, MagListPageRowCount);//系统格式要求
            base.Load(false,InterFacePageUrl);
        }

        /// <summary>
        /// 单张杂志图片加载完成
        /// </summary>
        /// <param name="Success"></param>
        /// <param name="Sender"></param>
        /// <param name="Index"></param>
        /// <param name="Image"></param>
        void ImgsLoader_OnOneCompleteEvent(bool Success, ImagesLoader Sender, int Index, BitmapImage Image)
        {
            // A negative Index is skipped. Otherwise Index is the position in MagModelList, which
            // holds because covers are queued in the same order that magazines are added.
            if (Index>=0)
                MagModelList[Index].MagCover = Image;
        }

        public override void BindToList(bool IsSuccess,string BindList)
        {
            XElement XE = null;
            try
            {
                XDocument XDoc = XDocument.Parse(BindList);
                XE = XDoc.Element("wml").Element("card").Element("maglist");
            }
            catch (Exception) { }
            // Content that is not XML or lacks wml/card/maglist is reported as a failure.
            if (XE == null)
            {
                SendEvent_OnCompleteEvent(false, 0);
                return;
            }
            // magcount is the total across all pages, not the number of entries in this response.
            int MagCount =Convert.ToInt32(XE.Attribute("magcount").Value);//当前杂志总数

            //绑定数据
            Bind_MagList(XE);
            SendEvent_OnCompleteEvent(IsSuccess, MagCount);
        }

        /// <summary>
        /// 发送事件
        /// </summary>
        /// <param name="Success"></param>
        /// <param name="MagCount">杂志总数量</param>
        public void SendEvent_OnCompleteEvent(bool Success, int MagCount)
        {
            Assist.Event.iCompleteEventArgs oArgs = new Assist.Event.iCompleteEventArgs();

            // PageCount rounds up: 45 magazines at 20 per page gives Math.Ceiling(2.25) = 3. A
            // failed parse passes 0 and yields 0 pages.
            oArgs.SetDicContent("PageCount", (int)Math.Ceiling(Convert.ToDouble(MagCount) / m_MagListPageRowCount));
            oArgs.Success = Success;
            Event_OnCompleteEvent(oArgs);
        }

        /// <summary>
        /// 绑定杂志列表
        /// </summary>
        /// <param name="XE"></param>
        private void Bind_MagList(XElement XE)
        {
            int count = 0;
            foreach (XNode xNode in XE.Nodes())
            {
                XElement Xe = xNode as XElement;

                Magazine Mag = new Magazine();
                Mag.MagID = Convert.ToInt32(Xe.Attribute("vmagid").Value);
                Mag.MagCoverUrl = Xe.Attribute("simg").Value;
                // Each entry starts with the bundled placeholder image until its downloaded cover
                // replaces it.
                Mag.MagCover = new BitmapImage(new Uri("/Res/ArtBack.jpg", UriKind.Relative));

                Mag.MagName = Xe.Attribute("brandname").Value;
                Mag.ISSN = Xe.Attribute("caption").Value;
                // Descriptions longer than 20 characters are cut to their first 20 with '…'
                // appended, so a 25-character text shows 20 characters plus the ellipsis.
                Mag.Summary = Xe.Attribute("desc").Value.Length > 20 ? Xe.Attribute("desc").Value.Substring(0, 20) + "…" : Xe.Attribute("desc").Value;
                Mag.Level = Xe.Attribute("level").Value;

                ImgsLoader.AddUrlTask(Mag.MagCoverUrl, "Index");//加入封面队列

                MagModelList.Add(Mag);
                count += 1;
            }
            // Downloading starts only after every cover is queued, so the list is complete before
            // any cover callback indexes into it.
            ImgsLoader.BeginLoad("/Temp");//启动封面图片队列加载
        }
    }
}
