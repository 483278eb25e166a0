/*
 * Shows an online magazine one page at a time, each page being an article or an inserted ad, and
 * turns pages with a swipe that a timer animates. On load, MagID and a position come from
 * RuntimeStatus or the query string and VMAG is asked for the magazine; its completion fills
 * lstPageIndex with articles, binds the ad control and, on a fresh open, shows the page. Arriving
 * ads are inserted into lstPageIndex, and a restored position is shown only then. BindContent
 * alone switches pages; leaving either clears or saves the position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.ComponentModel;
using QUAVERIA.Phone.BLLib.Data;
using QUAVERIA.Phone.BLLib.DataModel;
using QUAVERIA.Phone.BLLib;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using Assist.IO;
using System.Windows.Interop;
using System.Windows.Input;
using Config = QUAVERIA.Phone.BLLib.Config;
namespace QUAVERIA.Phone.Phone7Client
{
    public partial class ReadArticleOnline : PhoneApplicationPage
    {
        /// <summary>
        /// Reading order of pages: each entry is {article index, -2} for an article or {page
        /// number, ad id} for an ad, and PageIndex is a position in this list. With three articles
        /// and ads for page 0 (id 7) and the last page (id 9) it becomes
        /// {0,-2},{1,7},{1,-2},{2,9},{2,-2}.
        /// </summary>
        List<int[]> lstPageIndex = new List<int[]>();
        private VMAG objVmag;
        int MagID;
        int PageIndex;
        Guid ArticleID;
        ReadingReport objReadingReport;
        DispatcherTimer timer = new DispatcherTimer();
        private enum TurnPageOrientation
        {
            /// <summary>
            /// 取消
            /// </summary>
            Nothing = 0,
            /// <summary>
            /// 向左翻
            /// </summary>
            Left = 1,
            /// <summary>
            /// 向右翻
            /// </summary>
            Right = 2
        }
        /// <summary>
        /// Nothing stops timer_Tick from moving the content.
        /// </summary>
        private TurnPageOrientation CurrentTurnPageOrientation;
        /// <summary>
        /// Article currently shown; it starts as an empty model so BindContent's first unsubscribe
        /// has an instance to act on.
        /// </summary>
        QUAVERIA.Phone.BLLib.DataModel.ArticleModel Art = new QUAVERIA.Phone.BLLib.DataModel.ArticleModel();
        /// <summary>
        /// Set once a drag passes the thresholds in ManipulationDelta; ManipulationCompleted
        /// ignores gestures that never set it.
        /// </summary>
        private bool isMouseCaptured;
        public ReadArticleOnline()
        {
            InitializeComponent();
            objVmag = new VMAG(App.InterfaceUrlRoot, App.UrlParameter, App.ArticleImageUrlRoot);
            objVmag.OnCompleteEvent += new Assist.Event.CompleteEventHander(objVmag_OnCompleteEvent);

            // A 1 ms interval makes the timer tick as often as the dispatcher allows; each tick
            // moves the content 30 units.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            timer.Tick += new EventHandler(timer_Tick);

            // The ad control reports fetched ad positions and can request a jump to a page number;
            // both handlers rewrite PageIndex against lstPageIndex.
            ADCtrl.OnGETADCompleteEvent += new QUAVERIA.Phone.BLLib.Ctrl.MAGAD.GETADCompleteEvent(ADCtrl_OnGETADCompleteEvent);
            ADCtrl.OnPageIndexChangeEvent += new QUAVERIA.Phone.BLLib.Ctrl.MAGAD.PageIndexChangeEvent(ADCtrl_OnPageIndexChangeEvent);

        }

        /// <summary>
        /// Turns a page number into a list position: 1 and below map to article 0, any other n to
        /// n-1, and the first entry whose first value matches wins, which is the ad entry if one
        /// sits before that article. If nothing matches, PageIndex is kept and the current page is
        /// rebound.
        /// </summary>
        void ADCtrl_OnPageIndexChangeEvent(int _Pageindex)
        {
            _Pageindex = _Pageindex <= 1 ? 0 : _Pageindex - 1;
            for (int i = 0; i < lstPageIndex.Count; i++)
            {
                if (lstPageIndex[i][0] == _Pageindex)
                {
                    PageIndex = i;
                    break;
                }
            }
            BindContent();
        }
        /// <summary>
        /// Merges ad positions into lstPageIndex: page number 0 places the ad before the second
        /// article, -1 before the last article, any other positive n before article index n; other
        /// negative numbers add nothing.
        /// </summary>
        void ADCtrl_OnGETADCompleteEvent(bool _Success, List<QUAVERIA.Phone.BLLib.DataModel.PagenumberAndADID> ADlist)
        {
            if (_Success)
            {
                #region 广告数据显示方法，预留的广告点位置是   （某页码、第一页，倒数第一页）

                for (int i = 0; i < ADlist.Count; i++)
                {
                    switch (ADlist[i].PageNumber)
                    {
                        case 0:
                            InsertADToList(1, ADlist[i].ADid);
                            break;
                        case -1:
                            // Last()[0] is the index carried by the final entry, normally the last
                            // article.
                            InsertADToList(lstPageIndex.Last()[0], ADlist[i].ADid);
                            break;
                        default:
                            InsertADToList(ADlist[i].PageNumber, ADlist[i].ADid);
                            break;
                    }
                }

                Assist.Debug.Trace("加载广告后得到到的文章页码信息：");
                for (int i = 0; i < lstPageIndex.Count; i++)
                {
                    Assist.Debug.TraceFormat("list<{0},{1}>", lstPageIndex[i][0], lstPageIndex[i][1]);
                }
                // When state was restored, PageIndex already holds a list position saved on
                // leaving, so the page is rebound now. On a fresh open PageIndex still holds an
                // article index and BindContent already ran before the ads arrived, so it is only
                // remapped to the list position of that article's own entry, past any ad page
                // inserted ahead of it.
                if (RuntimeStatus.ContainsKey(RuntimeStatus.Key_MagID) || RuntimeStatus.ContainsKey(RuntimeStatus.Key_ReaderBackPageIndex_ + this.MagID))
                {
                    BindContent();
                }
                else
                {
                    for (int i = 0; i < lstPageIndex.Count; i++)
                    {
                        if (lstPageIndex[i][0] == PageIndex && lstPageIndex[i][1] == -2)
                        {
                            PageIndex = i;
                            break;
                        }
                    }
                }
                #endregion
            }
            // Without ads a restored page is bound all the same.
            else if (RuntimeStatus.ContainsKey(RuntimeStatus.Key_MagID) || RuntimeStatus.ContainsKey(RuntimeStatus.Key_ReaderBackPageIndex_ + this.MagID))
            {
                BindContent();
            }
        }

        /// <summary>
        /// Only acts for the article whose PageIndex matches Art's; the delayed action reads Art
        /// when it runs, so it shows the image of whatever article is current by then.
        /// </summary>
        void objVmag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ImgSource")
            {
                ArticleModel objArticle = (ArticleModel)sender;
                if (Art.PageIndex == objArticle.PageIndex)
                {
                    Assist.Ctrl.UIHelper.SetTimeout(5000, new Action(() =>
                    {
                        imgArticleImage.Source = Art.ImgSource;
                    }));
                }
            }
        }

        #region 页面通道事件
        /// <summary>
        /// The page list is emptied before the magazine is requested, so the completion handler
        /// appends to a fresh list.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            Ctrl_ProcessWait.Begin("正在打开杂志，请稍后...");

            objReadingReport = new ReadingReport(App.InterfaceUrlRoot, App.UrlParameter);

            lstPageIndex = new List<int[]>();

            // A saved MagID means the page is re-entered after leaving forward; its PageIndex is
            // then a list position, while the query string carries an article index.
            if (RuntimeStatus.ContainsKey(RuntimeStatus.Key_MagID))
            {
                MagID = RuntimeStatus.Get(RuntimeStatus.Key_MagID, 0);
                PageIndex = RuntimeStatus.Get(RuntimeStatus.Key_PageIndex, 0);
            }
            else
            {
                // int.Parse throws on a non-numeric value; a missing key gives 0, and a missing
                // ArticleID gives Guid.Empty, which skips the lookup by ID.
                MagID = NavigationContext.QueryString.ContainsKey("MagID") == true ? int.Parse(NavigationContext.QueryString["MagID"]) : 0;
                PageIndex = NavigationContext.QueryString.ContainsKey("PageIndex") == true ? int.Parse(NavigationContext.QueryString["PageIndex"]) : 0;
                ArticleID = NavigationContext.QueryString.ContainsKey("ArticleID") == true ? new Guid(NavigationContext.QueryString["ArticleID"]) : Guid.Empty;
            }
            //如果上次有返回页码信息
            int BackPageIndex = RuntimeStatus.Get(RuntimeStatus.Key_ReaderBackPageIndex_ + MagID, -1);
            // -1 means no per-magazine back position; any other value overrides PageIndex, with
            // values below -1 taken as 0.
            if (BackPageIndex != -1)
            {
                PageIndex = BackPageIndex >= 0 ? BackPageIndex : 0;
            }

            objVmag.GetVMAGByID(MagID);

            this.TitlePanel.Background = new SolidColorBrush(Assist.Common.GetColorByString(Config.Theme.ReaderBackgroundColor));
            this.CanvasBody.Background = new SolidColorBrush(Assist.Common.GetColorByString(Config.Theme.ReaderBackgroundColor));
            this.LayoutRoot.Background = new SolidColorBrush(Assist.Common.GetColorByString(Config.Theme.ReaderBackgroundColor));
            this.ADBox.Background = new SolidColorBrush(Assist.Common.GetColorByString(Config.Theme.ReaderBackgroundColor));


            this.ApplicationTitle.Foreground = new SolidColorBrush(Assist.Common.GetColorByString(Config.Theme.ReaderTextColor));
            this.articleTextContent.Foreground = new SolidColorBrush(Assist.Common.GetColorByString(Config.Theme.ReaderTextColor));
            this.articleTextContent.FontSize = Double.Parse(Config.Theme.ReaderTextSize);
        }

        #endregion


        #region 动画时间点事件
        /// <summary>
        /// Slides the content 30 units per tick; passing -550 (left) or 550 (right) turns the page,
        /// and BindContent then stops the timer and puts the content back at 10. A swipe released
        /// at -100 turns on the 16th tick, at -580.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            double value;
            switch (CurrentTurnPageOrientation)
            {
                case TurnPageOrientation.Left:
                    value = (double)this.stpContent.GetValue(Canvas.LeftProperty) - 30;
                    this.stpContent.SetValue(Canvas.LeftProperty, value);
                    if (value < -550)
                    {
                        PageIndex = PageIndex + 1;
                        BindContent();
                    }
                    break;
                case TurnPageOrientation.Right:
                    if (PageIndex >= 1)
                    {
                        value = (double)this.stpContent.GetValue(Canvas.LeftProperty) + 30;
                        this.stpContent.SetValue(Canvas.LeftProperty, value);
                        if (value > 550)
                        {
                            PageIndex = PageIndex - 1;
                            BindContent();
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// 上下广告都统一到此方法
        /// </summary>
        public void BindContent()
        {

            // Detaching from the previous article first keeps its late image updates from
            // replacing the new page's image.
            Art.PropertyChanged -= new PropertyChangedEventHandler(Art_PropertyChanged);

            timer.Stop();
            objReadingReport.LogEnd();
            ADCtrl.Finished();
            // A PageIndex past the end of the list, as before the magazine has loaded, changes
            // nothing beyond the steps above.
            if (lstPageIndex.Count > PageIndex)
            {
                // -2 marks an article entry; any other second value is an ad id handed to the ad
                // control.
                if (lstPageIndex[PageIndex][1] == -2)
                {
                    scrollViewerArticleContent.Visibility = System.Windows.Visibility.Visible;
                    ADBox.Visibility = System.Windows.Visibility.Collapsed;

                    objVmag.BufferImage(lstPageIndex[PageIndex][0], 2);
                    Art = objVmag.VMagazine.Articles[lstPageIndex[PageIndex][0]];

                    //开始阅读记录
                    objReadingReport.LogStart(Art.ArticleID.ToString());

                    Art.PropertyChanged += new PropertyChangedEventHandler(Art_PropertyChanged);

                    // The image may still be loading; Art_PropertyChanged swaps it in when
                    // ImgSource changes.
                    imgArticleImage.Source = Art.ImgSource;
                    imgArticleImage.CacheMode = new BitmapCache();

                    // Saves the list position, not the article index, which the restore path in
                    // PhoneApplicationPage_Loaded reads back.
                    RuntimeStatus.Set(RuntimeStatus.Key_PageIndex, PageIndex);

                    this.articleTextContent.Text = Art.ArticleContent;
                }
                else
                {
                    scrollViewerArticleContent.Visibility = System.Windows.Visibility.Collapsed;
                    ADBox.Visibility = System.Windows.Visibility.Visible;

                    ADCtrl.PageIndex(lstPageIndex[PageIndex][1]);

                }
                // Both kinds of page end at the rest state the drag handlers also return to: no
                // turn, scrolled to top, Left at 10.
                this.CurrentTurnPageOrientation = TurnPageOrientation.Nothing;
                this.scrollViewerArticleContent.ScrollToVerticalOffset(0);
                this.stpContent.SetValue(Canvas.LeftProperty, 10.0);
            }
        }
        #endregion


        void Art_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ImgSource")
            {
                imgArticleImage.Source = Art.ImgSource;
            }
        }

        /// <summary>
        /// Inserts an ad entry before the first entry whose first value equals InsertPageIndex;
        /// with {0,-2},{1,-2},{2,-2}, InsertADToList(1, 7) gives {0,-2},{1,7},{1,-2},{2,-2}. A
        /// number with no matching entry adds nothing.
        /// </summary>
        void InsertADToList(int InsertPageIndex, int ADID)
        {
            if (InsertPageIndex >= 1)
            {
                for (int i = 0; i < this.lstPageIndex.Count; i++)
                {
                    if (lstPageIndex[i][0] == InsertPageIndex)
                    {
                        this.lstPageIndex.Insert(i, new int[2] { InsertPageIndex, ADID });
                        break;
                    }
                }
            }
            else if (InsertPageIndex == 0)
            {
                // 0 puts the ad at list position 1 and -1 (below) puts it before the final entry;
                // on an empty list either Insert throws.
                this.lstPageIndex.Insert(1, new int[2] { InsertPageIndex, ADID });
            }
            else if (InsertPageIndex == -1)
            {
                this.lstPageIndex.Insert(this.lstPageIndex.Count - 1, new int[2] { InsertPageIndex, ADID });
            }
        }

        #region 绑定前会异步加上广告图标
        /// <summary>
        /// Runs when the magazine request finishes: one {i, -2} entry per article, then ad binding,
        /// then the starting position.
        /// </summary>
        void objVmag_OnCompleteEvent(object Sender, Assist.Event.iCompleteEventArgs e)
        {
            if (e.Success)
            {
                VMagazineModel objMag = objVmag.VMagazine;

                Assist.Debug.Trace("加载到的文章页码信息：");

                for (int i = 0; i < objMag.Articles.Count; i++)
                {
                    int[] obj = new int[2] { i, -2 };
                    this.lstPageIndex.Add(obj);
                    Assist.Debug.TraceFormat("list<{0},{1}>", obj[0], obj[1]);
                }

                ADCtrl.Bind(MagID, App.InterfaceUrlRoot, App.uid, NavigationService);

                //根据ID跳转到指定文章
                bool Found = false;
                // An ArticleID from the query string overrides PageIndex with that article's
                // index.
                if (ArticleID != Guid.Empty)
                {
                    for (int i = 0; i < objMag.Articles.Count; i++)
                    {
                        if (objMag.Articles[i].ArticleID == ArticleID)
                        {
                            PageIndex = i;
                            Found = true;
                            break;
                        }
                    }
                }
                // A negative PageIndex with no ID match falls back to article 0; otherwise the
                // chosen index is buffered as is.
                if (Found == false && PageIndex < 0)
                {
                    PageIndex = 0;
                    objVmag.BufferImage(0, 2);
                }
                else
                {
                    objVmag.BufferImage(PageIndex, 2);
                }
                //如果不是从后台返回的
                if (!RuntimeStatus.ContainsKey(RuntimeStatus.Key_MagID) && !RuntimeStatus.ContainsKey(RuntimeStatus.Key_ReaderBackPageIndex_ + this.MagID))
                {
                    // On a fresh open the page is shown now; a restored position waits for the ad
                    // handler, because it is a list position that may count ad entries.
                    BindContent();

                    //写入本地访问记录
                    ReadLog objReadLog = new ReadLog();
                    objReadLog.RecordOnce(objMag.MagID, objMag.MagName, objMag.Articles[0].ArticlePicFullURL);
                }
                Ctrl_ProcessWait.End();

            }
            else
            {
                MessageBox.Show("获取杂志失败，请检查网络");
                this.NavigationService.GoBack();
            }
        }
        #endregion
        #region  页面关闭事件
        /// <summary>
        /// Going back discards all saved position keys and uploads the reading and ad reports; any
        /// other navigation saves MagID, the list position and the per-magazine back position for
        /// PhoneApplicationPage_Loaded to restore.
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            objVmag.BreakBufferingImage();

            if (e.NavigationMode == NavigationMode.Back)
            {
                RuntimeStatus.Remove(RuntimeStatus.Key_MagID);
                RuntimeStatus.Remove(RuntimeStatus.Key_PageIndex);
                RuntimeStatus.Remove(RuntimeStatus.Key_ReaderBackPageIndex_ + this.MagID);
                //写入阅读日志
                objReadingReport.UploadReadingReportInfo(this.MagID);
                ADCtrl.UploadADShowInfo(this.MagID);
            }
            else
            {
                RuntimeStatus.Set(RuntimeStatus.Key_MagID, MagID);
                RuntimeStatus.Set(RuntimeStatus.Key_PageIndex, PageIndex);
                //设置-返回页码
                RuntimeStatus.Set(RuntimeStatus.Key_ReaderBackPageIndex_ + this.MagID, PageIndex);

                //添加本次阅读状态
                objReadingReport.SaveStatus();
                ADCtrl.SaveStatus();
            }

            //判断是否点击广告里面的链接，并且不是察看文章图章，是则清空缓存的状态
            if (this.ADBox.Visibility == System.Windows.Visibility.Visible && e.NavigationMode == NavigationMode.New && !e.Uri.OriginalString.StartsWith("app://"))
            {
                RuntimeStatus.Remove(RuntimeStatus.Key_MagID);
                RuntimeStatus.Remove(RuntimeStatus.Key_PageIndex);
                RuntimeStatus.Set(RuntimeStatus.Key_ReaderBackPageIndex_ + MagID, PageIndex);
            }
            RuntimeStatus.Save();

            base.OnNavigatingFrom(e);
        }
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
        }
        #endregion

        #region 拖动翻页
        /// <summary>
        /// On release, a swipe past 25 units left moves to the next list position unless on the
        /// last, past 25 right moves back unless on the first; anything else snaps the content to
        /// 10 and resumes the text.
        /// </summary>
        private void BorderContent_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (this.isMouseCaptured == true)
            {
                StackPanel panel = sender as StackPanel;
                isMouseCaptured = false;
                panel.ReleaseMouseCapture();
                if (e.TotalManipulation.Translation.X < -25)
                {
                    if (PageIndex < lstPageIndex.Count - 1)
                    {
                        Assist.Debug.Trace("不是最后一页，则开始翻页的动作");
                        this.articleTextContent.pause();
                        CurrentTurnPageOrientation = TurnPageOrientation.Left;
                        timer.Start();
                        Assist.Debug.Trace("翻下一页");

                    }
                    else
                    {
                        this.stpContent.SetValue(Canvas.LeftProperty, 10.0);
                        CurrentTurnPageOrientation = TurnPageOrientation.Nothing;
                        this.articleTextContent.resume();
                    }
                }
                else
                {
                    if (e.TotalManipulation.Translation.X > 25)
                    {
                        if (PageIndex >= 1)
                        {
                            this.articleTextContent.pause();
                            CurrentTurnPageOrientation = TurnPageOrientation.Right;
                            timer.Start();
                        }
                        else
                        {
                            this.stpContent.SetValue(Canvas.LeftProperty, 10.0);
                            CurrentTurnPageOrientation = TurnPageOrientation.Nothing;
                            this.articleTextContent.resume();
                        }
                    }
                    else
                    {
                        this.stpContent.SetValue(Canvas.LeftProperty, 10.0);
                        CurrentTurnPageOrientation = TurnPageOrientation.Nothing;
                        this.articleTextContent.resume();
                    }
                }
            }
        }

        /// <summary>
        /// Lets the content follow the finger once the drag is over 20 units sideways and under 20
        /// vertically; Left takes the raw offset, so a drag of -40 puts it at -40, not -30 from
        /// rest at 10.
        /// </summary>
        private void BorderContent_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (Math.Abs(e.CumulativeManipulation.Translation.X) > 20)
            {
                if (Math.Abs(e.CumulativeManipulation.Translation.Y) < 20)
                {
                    var item = sender as StackPanel;
                    item.SetValue(Canvas.LeftProperty, e.CumulativeManipulation.Translation.X);
                    if (!isMouseCaptured)
                    {
                        isMouseCaptured = true;
                        item.CaptureMouse();
                    }
                }
            }
        }
        #endregion




        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            RuntimeStatus.Remove(RuntimeStatus.Key_ArticleLog);
            RuntimeStatus.Remove(RuntimeStatus.Key_ADLog);
        }
    }
}
