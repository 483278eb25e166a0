/*
 * Loads one magazine's description and page images into a single VMagazineModel shared with the
 * caller. GetVMAGByID downloads the magazine XML and binds its info, its index and a flattened
 * page list. It then loads the first page image, and only after that raises OnCompleteEvent with
 * the model. Afterwards, BufferImage loads a small window of pages around the reader's position.
 * LoadArticleImage instead caches every page, reports progress through OnLoadArticlePercent, and
 * uses a five-second timer to raise OnExceptionEvent and stop when the network is gone. Both
 * buffering methods index Articles, so they need a completed load first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using QUAVERIA.Phone.BLLib.DataModel;
using System.Xml.Linq;
using Assist.Event;
using Assist;
using QUAVERIA.Phone.BLLib.Config;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.IO;
using Assist.Model;
using Assist.Net;
using System.Windows.Resources;
namespace QUAVERIA.Phone.BLLib.Data
{
    public class VMAG : iCompleteEvent, iExceptionEvent
    {
        /// <summary>
        /// 杂志对象
        /// </summary>
        public VMagazineModel VMagazine;
        /// <summary>
        /// 杂志数据接口URL
        /// 参数1：杂志ID
        /// </summary>
        string Interface_MagUrl;
        /// <summary>
        /// 缓存图片的超时计时器
        /// </summary>
        DispatcherTimer DownloadTimer = new DispatcherTimer();
        /// <summary>
        /// The constructor replaces this value with its ImageRootUrl argument.
        /// </summary>
        string ImageUrlRoot = "http://images.example/cms/newmag/Image/";
        /// <summary>
        /// 杂志ID
        /// </summary>
        int _MagID = 0;
        /// <summary>
        /// 文章的默认背景图片
        /// 用于下载时显示
        /// </summary>
        BitmapImage _defaultArticleImage = new BitmapImage(new Uri("/Res/ArtBack.jpg", UriKind.Relative));
        public VMAG(string InterfaceUrlRoot, string UrlParameter,string ImageRootUrl)
        {
            // The timer only polls the network while page caching runs; LoadArticleImage starts
            // it, and it stops at 100% or on cancel.
            DownloadTimer.Interval = new TimeSpan(0, 0, 5);
            DownloadTimer.Tick += new EventHandler(DownloadTimer_Tick);
            ImageUrlRoot = ImageRootUrl;
            // {0} is left for the magazine ID, which string.Format fills in GetVMAGByID.
            Interface_MagUrl = InterfaceUrlRoot + "/DataService/interface/getMagazine.jsp" + UrlParameter + "&vmagid={0}&type=3";
            VMagazine = new VMagazineModel();
        }

        void DownloadTimer_Tick(object sender, EventArgs e)
        {
            // With the network up a tick does nothing. Without it, caching is cancelled, which
            // also stops the timer, so the message is raised once.
            if (!Assist.Net.NetworkStatus.HasNetwork)
            {
                BreakBufferingImage();
                Event_OnException("网络连接失败");
            }
        }
        #region 杂志加载事件
        /// <summary>
        /// 杂志的加载完成事件
        /// </summary>
        public event CompleteEventHander OnCompleteEvent;
        /// <summary>
        /// 触发数据加载完成事件
        /// </summary>
        private void Event_OnCompleteEvent(bool success)
        {
            // ObjContent carries the shared VMagazine model itself, on success and failure alike,
            // so it may be partly filled.
            iCompleteEventArgs _arg = new iCompleteEventArgs();
            _arg.Success = success;
            _arg.ObjContent = VMagazine;
            if (OnCompleteEvent != null)
            {
                OnCompleteEvent(this, _arg);
            }
        }
        /// <summary>
        /// 接口报错事件
        /// </summary>
        public event ExceptionEventHander OnExceptionEvent;
        /// <summary>
        /// 触发异常信息
        /// </summary>
        /// <param name="Msg"></param>
        private void Event_OnException(string Msg)
        {
            iExceptionEventArgs _arg = new iExceptionEventArgs();
            _arg.ExceptionMsg = Msg;
            if (OnExceptionEvent != null)
            {
                OnExceptionEvent(this, _arg);
            }
        }
        #endregion
        #region 获取文章缓存进度

        /// <summary>
        /// Raised only from LoadArticleImage's per-image handler.
        /// </summary>
        public event LoadArticlePercent OnLoadArticlePercent;
        private void Event_OnLoadArticlePercent(int Percent)
        {
            Assist.Debug.TraceFormat("缓存文章{0}%", Percent);
            if (OnLoadArticlePercent != null)
            {
                OnLoadArticlePercent(Percent);
            }
        }
        public delegate void LoadArticlePercent(int Percent);
        #endregion
        #region 根据杂志ID获取具体杂志信息
        /// <summary>
        /// 根据杂志ID获取具体杂志信息
        /// </summary>
        public void GetVMAGByID(int MagID)
        {
            _MagID = MagID;
            string VMagUrl = string.Format(Interface_MagUrl, _MagID);
            Debug.TraceFormat("种子文件下载地址:{0}", VMagUrl);
            StringLoader objMagLoader = new StringLoader();
            objMagLoader.OnCompleteEvent += new CompleteEventHander(VMagLoader_OnCompleteEvent);
            objMagLoader.Load(VMagUrl, true, 3, "Mag/" + _MagID, "sid");
        }
        void VMagLoader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            // The first page image must load before completion is reported, so success means both
            // the XML and the cover page loaded.
            // A magazine without article pages counts as a failure, since there is no first page.
            if (e.Success && XMLStringBindToObject(e.StrContent) && VMagazine.Articles.Count > 0)
            {
                ImageLoader objImgLoader = new ImageLoader();
                objImgLoader.OnCompleteEvent += new CompleteEventHander(objImgLoader_OnCompleteEvent);
                objImgLoader.Load(VMagazine.Articles[0].ArticlePicFullURL, 0, 3,"Mag/"+_MagID);
            }
            else
                Event_OnCompleteEvent(false);

        }
        /// <summary>
        /// The success callers see is the first page image's result, since the XML has already
        /// bound by this point.
        /// </summary>
        void objImgLoader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            Event_OnCompleteEvent(e.Success);
        }
        /// <summary>
        /// 绑定对象
        /// </summary>
        private bool XMLStringBindToObject(string strMagXML)
        {
            // Any exception from parsing or binding, such as a missing element or an invalid Guid,
            // returns false; sections bind in order, so the model may be left partly filled.
            try
            {
                XDocument XEMag = XDocument.Parse(strMagXML);
                XElement XERoot = XEMag.Element("Magazine");

                GetMagInfo(XERoot.Element("MagInfo"));
                GetIndexInfo(XERoot.Element("Index"));
                GetArticleInfo(XERoot.Element("ArticleList"));
                return true;
            }
            catch
            {
                return false;
            }
        }
        private void GetMagInfo(XElement xeMagInfo)
        {
            VMagazine.MagName = xeMagInfo.Element("MagName").Value;
            VMagazine.Summary = xeMagInfo.Element("Summary").Value;
            VMagazine.MagID = _MagID;
        }
        private void GetIndexInfo(XElement xeIndexInfo)
        {
            // Index and article lists are cleared before refilling, so loading another ID replaces
            // rather than appends.
            this.VMagazine.Indexs.Clear();
            foreach (XElement item in xeIndexInfo.Nodes())
            {
                IndexModel _Index = new IndexModel();
                _Index.Name = item.Element("Name").Value;
                _Index.Summary = item.Element("Summary").Value;
                _Index.PageNum = item.Element("PageNum").Value;
                this.VMagazine.Indexs.Add(_Index);
            }
        }
        private void GetArticleInfo(XElement xeArticleInfo)
        {
            this.VMagazine.Articles.Clear();
            foreach (XElement item in xeArticleInfo.Nodes())
            {
                Guid _ArticleID = new Guid(item.Attribute("id").Value);
                String _ArticleName = item.Element("ArticelInfo").Element("ArticleName").Value;
                // PageIndex counts pages within one article and restarts at 0 for the next one,
                // while Articles is one flat list over all articles.
                int PageIndex = 0;
                var PicList = item.Element("ArticlePicList");
                foreach (XElement item2 in PicList.Nodes())
                {
                    // Entries whose PicName equals this dashed marker are skipped and do not
                    // advance PageIndex.
                    if (item2.Element("PicName").Value=="---------------")
                        continue;
                    ArticleModel _Article = new ArticleModel();
                    _Article.ArticleID = _ArticleID;
                    _Article.ArticleName = _ArticleName;
                    _Article.PageIndex = PageIndex;
                    // The file name is the page number plus the URL's extension: the third kept
                    // page with a URL ending in .png is named 2.png.
                    _Article.ArticlePicName = PageIndex + Path.GetExtension(item2.Element("PicURL").Value);
                    _Article.ArticlePicURL = item2.Element("PicURL").Value;
                    _Article.ArticlePicFullURL = (ImageUrlRoot + _Article.ArticlePicURL.Replace(@"\", "/")).Replace("http://", "http:##").Replace("//", "/").Replace("http:##", "http://");
                    string txtDesc = item2.Element("PicDesc").Value;
                    // Replacing with null removes only the Tel tags and keeps the text between
                    // them.
                    txtDesc = txtDesc.Replace("[Tel]", null).Replace("[/Tel]", null);
                    // The pattern is lazy, so each block ends at its own [/URL] and text between
                    // separate blocks is kept.
                    txtDesc = Regex.Replace(txtDesc, @"\[URL\].*?\[\/URL\]", string.Empty); ////对[URL]进行正则匹配条文替换
                    _Article.ArticleContent = txtDesc;
                    _Article.ImgSource = _defaultArticleImage;
                    this.VMagazine.Articles.Add(_Article);
                    PageIndex++;
                }
            }
        }
        #endregion
        /// <summary>
        /// 是否允许下载
        /// </summary>
        bool AllowBufferingImage;
        /// <summary>
        /// 缓存预览文章图片
        /// </summary>
        public void BufferImage(int StartArticlePageNum,int BufferImageCount=2)
        {
            // Negative pages are ignored; Articles must already be filled by a completed load.
            if (StartArticlePageNum < 0)
            {
                return;
            }
            // Pages two before and two after the start are reset to the shared placeholder,
            // releasing images that have left the window. With start 5 and the default count,
            // pages 3 and 7 are reset and pages 5 and 6 are queued, stopping early at the last
            // page.
            if (StartArticlePageNum >= 2)
            {
                VMagazine.Articles[StartArticlePageNum - 2].ImgSource = _defaultArticleImage;
            }
            if (StartArticlePageNum + 2 < VMagazine.Articles.Count)
            {
                VMagazine.Articles[StartArticlePageNum + 2].ImgSource = _defaultArticleImage;
            }
            AllowBufferingImage = true;
            ImagesLoader objImgsLoader = new ImagesLoader();
            objImgsLoader.OnCompleteEvent += new CompleteEventHander(ArticleBufferLoader_OnCompleteEvent);
            for (int i = StartArticlePageNum; i < (StartArticlePageNum + BufferImageCount); i++)
            {
                if (i >= VMagazine.Articles.Count)
                    break;
                // The page's Articles position is passed as the task key; the completion handler
                // uses each ImageModel's Index as an Articles position.
                objImgsLoader.AddUrlTask(VMagazine.Articles[i].ArticlePicFullURL, i.ToString());
            }
            objImgsLoader.BeginLoad("/Mag/" + _MagID);//缓存文章预览

           
        }
        void ArticleBufferLoader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            // Images are applied only when the whole batch reports success; a failed batch leaves
            // its pages on whatever they held.
            if (e.Success)
            {
                List<ImageModel> imgList = (List<ImageModel>)e.ObjContent;
                for (int i = 0; i < imgList.Count; i++)
                {
                    VMagazine.Articles[imgList[i].Index].ImgSource = imgList[i].Image;
                }
            }
        }

        /// <summary>
        /// 终止继续下载图片进程
        /// </summary>
        public void BreakBufferingImage()
        {
            DownloadTimer.Stop();
            // The flag is set by BufferImage and LoadArticleImage and read only by
            // LoadArticleImage's per-image handler, which stops its loader on the next finished
            // image.
            AllowBufferingImage = false;
        }
        /// <summary>
        /// 缓存杂志所有文章的预览信息
        /// </summary>
        /// <param name="Start"></param>
        public void LoadArticleImage(int Start=0)
        {
            // The per-image handler stops the loader once the timer is off, so the timer must run
            // for caching to continue.
            DownloadTimer.Start();
            AllowBufferingImage = true;
            ImagesLoader objImgsLoader = new ImagesLoader();
            objImgsLoader.OnOneCompleteEvent += new ImagesLoader.OneCompleteEvent(ArticleImageLoader_OnOneCompleteEvent);
            // Pages are queued from Start to the end and then wrap to the front: with five pages
            // and Start 3, the order is 3, 4, 0, 1, 2.
            for (int i = Start; i < VMagazine.Articles.Count; i++)
            {
                objImgsLoader.AddUrlTask(VMagazine.Articles[i].ArticlePicFullURL, i.ToString());
            }
            if (Start != 0)
            {
                for (int i = 0; i < Start; i++)
                {
                    objImgsLoader.AddUrlTask(VMagazine.Articles[i].ArticlePicFullURL, i.ToString());
                }
            }
            objImgsLoader.BeginLoad("/Mag/" + _MagID);
        }
        void ArticleImageLoader_OnOneCompleteEvent(bool Success, ImagesLoader Sender, int Index, BitmapImage Image)
        {
            if (Success)
            {
                // Percent is the share of pages finished so far, whatever the start page; with 10
                // pages, the fifth finished gives 50, and only the last gives 100.
                int percent = Sender.ImgSourceList.Count * 100 / VMagazine.Articles.Count;
                if (percent == 100)
                {
                    // Stopping the timer here also makes the check below stop the loader.
                    DownloadTimer.Stop();
                }
                Event_OnLoadArticlePercent(percent);
            }
            // Cancelling is only noticed when the next image finishes, so one more download may
            // complete after BreakBufferingImage. The stopped timer marks the cancel too, as a
            // later BufferImage sets AllowBufferingImage again.
            if (!AllowBufferingImage || !DownloadTimer.IsEnabled)
            {
                Sender.Stop();
                DownloadTimer.Stop();
            }
        }
        /// <summary>
        /// 文章的默认背景图片
        /// 用于下载时显示
        /// </summary>
        /// <returns></returns>
        public BitmapImage DefaultArticleImage
        {
            get
            {
                // Returns the shared placeholder that pages hold before their image loads and
                // after BufferImage releases them.
                return this._defaultArticleImage;
            }
        }

    }

}
