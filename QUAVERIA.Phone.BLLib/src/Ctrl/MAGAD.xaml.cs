/*
 * Shows one advertisement page inside a reader and turns taps on its hotspots into actions. Bind
 * creates the ad loader and the ad logger and starts a load; on completion, subscribers of
 * OnGETADCompleteEvent get a list pairing each ad with a page number. PageIndex then draws the
 * chosen ad's picture and text. When that picture opens, bit_ImageOpened sizes the canvas and
 * Action lays hotspots over it, scaled from image pixels to a 460-wide view. A press and release
 * with little horizontal travel runs HotPointClick, which logs the click and acts on the item's
 * type; Finished and a hotspot click need the logger that Bind creates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Collections.Generic;
using Assist.Event;
using QUAVERIA.Phone.BLLib.DataModel;
using Assist.Net;
using Microsoft.Phone.Tasks;
using Assist.IO;
using System.Linq;
using Assist.Ctrl;
namespace QUAVERIA.Phone.BLLib.Ctrl
{
    public partial class MAGAD : UserControl
    {
        /// <summary>
        /// Ad loader created by Bind and null before it; its ad and aditem lists feed PageIndex,
        /// GetADItem and GetADPagenumberList.
        /// </summary>
        public Data.GetAD GetAD;
        /// <summary>
        /// Logger for ad shows, show ends and clicks, created in Bind.
        /// </summary>
        private Data.ADlog objADlog;
        System.Windows.Navigation.NavigationService nav;
        /// <summary>
        /// Magazine being read; a type 0 hotspot compares its target id with this to choose between
        /// navigating away and raising PageChange.
        /// </summary>
        int MagID;
        /// <summary>
        /// 当前请求的广告id
        /// </summary>
        int RequestADid;
        /// <summary>
        /// Set to true for 1800 ms after a hotspot click; cleared on Loaded and on every PageIndex
        /// call.
        /// </summary>
        public bool IsClickLoading;

        public MAGAD()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            IsClickLoading = false;
        }

        #region 获取列表数据的事件
        /// <summary>
        /// 起始页面为封面，所以需要一个时时的请求
        /// 当数据请求完成时
        /// </summary>
        /// <param name="e">请求完成的情况</param>
        private void adGetData_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            if (e.Success)
            {
                GetADPagenumberList();
                if (GETADComplete != null)
                {
                    // Subscribers get one entry per loaded ad on success, and null rather than an
                    // empty list on failure.
                    GETADComplete(e.Success, GetADPagenumberList());
                }
            }
            else
            {
                if (GETADComplete != null)
                {
                    GETADComplete(e.Success, null);
                }
            }
        }
        #endregion

        #region 对外方法
        /// <summary>
        /// Each call builds a new loader and logger and subscribes to the new loader;
        /// loadData(false) starts the request, and the result comes back through
        /// adGetData_OnCompleteEvent.
        /// </summary>
        public void Bind(int _MagID, string InterfaceUrlRoot, int Uid, NavigationService _nav)
        {
            nav = _nav;
            MagID = _MagID;
            GetAD = new Data.GetAD(InterfaceUrlRoot, MagID);
            GetAD.OnCompleteEvent += new CompleteEventHander(adGetData_OnCompleteEvent);
            objADlog = new Data.ADlog(InterfaceUrlRoot, Uid);
            GetAD.loadData(false);
        }

        /// <summary>
        /// 当翻页的时候旧获取设置当前的广告
        /// </summary>
        /// <param name="adid"></param>
        public void PageIndex(int adid)
        {
            IsClickLoading = false;
            if (GetAD != null)
            {
                // Removes the previous ad's picture and hotspots first, so an id not found in
                // GetAD.ad leaves the view empty.
                adCanvas.Children.Clear();
                ADTextContent.Text = string.Empty;
                // If several ads share the id, only the first one is shown and logged.
                List<AD> nowad = GetAD.ad.Where(p => p.ADid == adid).ToList();
                if (nowad.Count > 0)
                {
                    objADlog.LogStart(nowad[0].ADid, nowad[0].PageNumber);
                    Uri uri = new Uri(nowad[0].Pic1Url, UriKind.Absolute);
                    BitmapImage bitmap = new BitmapImage();
                    // The handler is attached before UriSource is set, so the load the next
                    // assignment starts reports to bit_ImageOpened.
                    bitmap.ImageOpened += new EventHandler<RoutedEventArgs>(bit_ImageOpened);
                    bitmap.UriSource = uri;
                    Image img = new Image();
                    img.Name = adid.ToString();
                    img.Source = bitmap;
                    // The fixed 460 width is the reference that bit_ImageOpened and GetCoefficient
                    // scale against.
                    img.Width = 460;
                    adCanvas.Children.Add(img);
                    if (nowad[0].Content != "")
                    {
                        ADTextContent.Foreground = new SolidColorBrush(Assist.Common.GetColorByString(Config.Theme.ReaderTextColor));
                        // double.Parse throws if the theme's text size is not a number.
                        ADTextContent.FontSize = double.Parse(Config.Theme.ReaderTextSize);
                        ADTextContent.Width = 460;
                        ADTextContent.Text = nowad[0].Content;
                    }
                    // bit_ImageOpened reads this field; an older image that opens after a page turn
                    // is no longer on the canvas and is ignored there.
                    RequestADid = adid;
                }
            }
        }

        /// <summary>
        /// 获取背景图片
        /// </summary>
        /// <returns></returns>
        private Image GetDefaultImg()
        {
            // Builds a 460 by 750 image from the app's bundled background resource.
            Image defaultImg = new Image();
            defaultImg.Source = new BitmapImage(new Uri("/Res/ArtBack.jpg", UriKind.Relative));
            defaultImg.Width = 460;
            defaultImg.Height = 750;
            return defaultImg;
        }

        private void bit_ImageOpened(object sender, RoutedEventArgs e)
        {

            // The wait indicator ends on every opened image, even a stale one, before the check
            // below.
            Ctrl_ProcessWait.End();
            BitmapImage img = sender as BitmapImage;
            // A picture from an earlier page was removed by Clear in PageIndex, so it no longer
            // matches any canvas child and is ignored.
            if (!adCanvas.Children.OfType<Image>().Any(i => i.Source == img))
                return;
            imgWidth = img.PixelWidth;
            imgHeight = img.PixelHeight;
            // Keeps the picture's aspect ratio at width 460: a 920 by 1300 image gives a canvas
            // height of 1300 * 460 / 920 = 650.
            adCanvas.SetValue(HeightProperty, (double)(imgHeight * (460.00f / imgWidth)));
            // Hotspots are drawn only after the picture's size is known, since their scaling uses
            // imgWidth.
            Action(RequestADid);
        }
        /// <summary>
        /// Defaults used by GetCoefficient until the first picture opens, giving a factor of 460 /
        /// 480.
        /// </summary>
        int imgWidth = 480, imgHeight = 640;

        #region 获取坐标值
        /// <summary>
        /// 坐标值与图像宽高比
        /// </summary>
        /// <param name="X"></param>
        /// <returns></returns>
        public double GetCoefficient(string X)
        {
            // Parses a pixel value from the ad data and scales it by the same factor used for the
            // canvas height; with imgWidth 920, "200" becomes 100. Convert.ToInt32 throws on
            // non-numeric text and returns 0 for null.
            return Convert.ToInt32(X) * (460.00f / imgWidth);
        }
        #endregion

        /// <summary>
        /// Adds one control per hotspot of the ad: an icon image when ItemIconUrl is set, otherwise
        /// a Border with a filled background at zero opacity. X, Y, width and height all use
        /// GetCoefficient, so hotspots stay aligned with the scaled picture.
        /// </summary>
        public void Action(int adid)
        {
            List<ADItem> aditem = GetADItem(adid);
            if (aditem.Count > 0)
            {

                foreach (ADItem itemsad in aditem)
                {
                    // The continue statements below skip the Border code, so each hotspot gets
                    // exactly one control.
                    if (itemsad.ItemIconUrl != "")//增加了热点图片显示
                    {
                        Image imgControl = new Image();
                        imgControl.Source = new BitmapImage(new Uri(itemsad.ItemIconUrl, UriKind.Absolute));
                        imgControl.SetValue(Canvas.LeftProperty, GetCoefficient(itemsad.ItemX));
                        imgControl.SetValue(Canvas.TopProperty, GetCoefficient(itemsad.ItemY));
                        imgControl.SetValue(WidthProperty, GetCoefficient(itemsad.ItemWidth));
                        imgControl.SetValue(HeightProperty, GetCoefficient(itemsad.ItemHeight));
                        imgControl.Tag = itemsad;
                        // Both control kinds record the press position through the same handler;
                        // each kind has its own release handler.
                        imgControl.MouseLeftButtonDown += new MouseButtonEventHandler(UserControl_MouseLeftButtonDown);
                        imgControl.MouseLeftButtonUp += new MouseButtonEventHandler(ImageControl_MouseLeftButtonUp);
                        // If adding the control throws, that hotspot is skipped and the rest are
                        // still drawn.
                        try
                        {
                            adCanvas.Children.Add(imgControl);
                            continue;
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    // Used when the hotspot has no icon URL.
                    Border border = new Border();//创建隐藏热点
                    border.Background = new SolidColorBrush(Colors.Green);
                    border.Opacity = 0;
                    border.SetValue(Canvas.LeftProperty, GetCoefficient(itemsad.ItemX));
                    border.SetValue(Canvas.TopProperty, GetCoefficient(itemsad.ItemY));
                    border.SetValue(WidthProperty, GetCoefficient(itemsad.ItemWidth));
                    border.SetValue(HeightProperty, GetCoefficient(itemsad.ItemHeight));
                    border.Tag = itemsad;
                    border.MouseLeftButtonDown += new MouseButtonEventHandler(UserControl_MouseLeftButtonDown);
                    border.MouseLeftButtonUp += new MouseButtonEventHandler(BorderControl_MouseLeftButtonUp);
                    try
                    {
                        adCanvas.Children.Add(border);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        ///  根据广告中页面显示中的adid获取该广告页面的数据并返回一个热点列表
        /// </summary>
        /// <param name="Adid"></param>
        /// <returns></returns>
        public List<ADItem> GetADItem(int Adid)
        {
            // Returns an empty list, never null, before Bind or when no hotspots are loaded.
            List<ADItem> aditemlist = new List<ADItem>();
            if (GetAD != null && GetAD.aditem.Count > 0)
            {
                aditemlist = GetAD.aditem.Where(p => p.ADid == Adid).ToList();
            }
            return aditemlist;
        }

        #region 获取广告中关联广告id的集合
        /// <summary>
        /// Maps each loaded ad to a page number: Position "5" gives 0, "6" gives -1, and any other
        /// value gives the ad's own PageNumber. Returns an empty list before Bind or when there are
        /// no ads.
        /// </summary>
        public List<PagenumberAndADID> GetADPagenumberList()
        {
            List<PagenumberAndADID> ADlist = new List<PagenumberAndADID>();
            if (GetAD != null && GetAD.ad.Count > 0)
            {
                foreach (AD item in GetAD.ad)
                {
                    PagenumberAndADID _pages = new PagenumberAndADID();
                    //被推荐的广告
                    if (item.Position == "5")
                    {
                        _pages.PageNumber = 0;
                    }
                    else if (item.Position == "6")
                    {
                        //被推荐发送广告的ID
                        _pages.PageNumber = -1;
                    }
                    else
                    {
                        //插入广告的页数
                        _pages.PageNumber = item.PageNumber;
                    }
                    _pages.ADid = item.ADid;
                    ADlist.Add(_pages);
                }
            }
            return ADlist;
        }
        #endregion


        public delegate void GETADCompleteEvent(bool _Success, List<QUAVERIA.Phone.BLLib.DataModel.PagenumberAndADID> ADlist);
        private GETADCompleteEvent GETADComplete;
        public event GETADCompleteEvent OnGETADCompleteEvent
        {
            add { GETADComplete += value; }
            remove { GETADComplete -= value; }
        }

        /// <summary>
        /// Stops any audio and detaches its state handler so a later state change cannot end the
        /// wait indicator. It also clears both containers and the text, then logs the end of the
        /// show; objADlog is used without a null check, so Bind must have run.
        /// </summary>
        public void Finished()
        {
            if (media != null)
            {
                media.Stop();
                media.CurrentStateChanged -= new RoutedEventHandler(media_CurrentStateChanged);
            }
            adBox.Children.Clear();
            adCanvas.Children.Clear();
            Ctrl_ProcessWait.End();
            ADTextContent.Text = string.Empty;
            objADlog.LogEnd();
        }

        /// <summary>
        /// Does nothing for a null item and only shows a message when there is no network;
        /// otherwise it logs the click and runs the action chosen by ItemType.
        /// </summary>
        private void HotPointClick(QUAVERIA.Phone.BLLib.DataModel.ADItem ADInfo)
        {
            if (ADInfo == null)
            {
                return;
            }
            if (Assist.Net.NetworkStatus.NowHasNetwork == false)
            {
                MessageBox.Show("无法连接到网络，打开失败");
                return;
            }
            // The flag is set through the dispatcher, so it may change after the action below has
            // started; if it is already true the 1800 ms reset is not restarted.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (IsClickLoading == false)
                {
                    IsClickLoading = true;
                    Assist.Ctrl.UIHelper.SetTimeout(1800, () =>
                    {
                        IsClickLoading = false;
                    });
                }
            });
            // The click is logged before the action runs, so clicks whose action then fails are
            // counted too.
            objADlog.SentClickAD(ADInfo.ADid, MagID, ADInfo.Itemid);
            // ItemType values outside 0 to 5 match no case, so the click is only logged.
            try
            {
                // Any parse or launcher error in the cases below ends in the catch, which tells the
                // user that nothing could be opened.
                switch (int.Parse(ADInfo.ItemType))
                {
                    // Content has the form "magazineId:page". The page is moved to zero-based
                    // numbering, with anything at or below 1 becoming 0: "12:5" gives index 4, and
                    // "12:1" or "12:0" gives 0.
                    case 0:
                        //原来的这时广告意义上带领的杂志阅读
                        string[] IDandPageIndex = ADInfo.ItemContent.Split(':');//将广告内容用:分割，一个带出杂志，一个是单价
                        if (IDandPageIndex.Length == 2)
                        {
                            int pageindex = int.Parse(IDandPageIndex[1]);
                            pageindex = (pageindex <= 1) ? 0 : (pageindex - 1);//广告给的页码与显示页码相差1页
                            if (int.Parse(IDandPageIndex[0]) != MagID)
                            {
                                // A different magazine opens in the online reader page, with its
                                // id and the computed index passed as query values.
                                nav.Navigate(new Uri(@"/ReadArticleOnline.xaml?MagID=" + IDandPageIndex[0] + "&PageIndex=" + pageindex, UriKind.Relative));
                            }
                            else
                            {
                                // For the current magazine, subscribers of OnPageIndexChangeEvent
                                // turn the page; with no subscriber, nothing happens.
                                if (PageChange != null)
                                {
                                    PageChange(pageindex);
                                }
                            }
                        }
                        // With no ':' in the content, IDandPageIndex[1] throws here and the catch
                        // reports it.
                        Assist.Debug.TraceFormat("开始杂志杂志,杂志ID={0}，第{1}页", IDandPageIndex[0], IDandPageIndex[1]);
                        break;
                    case 1:
                        // Opens the item content as a web address in the phone browser.
                        WebBrowserTask webTask = new WebBrowserTask();
                        webTask.URL = ADInfo.ItemContent;
                        webTask.Show();
                        Assist.Debug.TraceFormat("广告打开网页，URL={0}", webTask.URL);
                        break;
                    case 2:
                        // Dials the item content as a phone number.
                        PhoneCallTask phoneTask = new PhoneCallTask();
                        phoneTask.PhoneNumber = ADInfo.ItemContent;
                        phoneTask.Show();
                        Assist.Debug.TraceFormat("广告打开拨号，手机号={0}", phoneTask.PhoneNumber);
                        break;
                    case 3:
                        MediaPlayerLauncher LauncherVideo = new MediaPlayerLauncher();
                        // Video plays in the system player with only pause and stop controls.
                        LauncherVideo.Controls = MediaPlaybackControls.Pause | MediaPlaybackControls.Stop;
                        LauncherVideo.Media = new Uri(ADInfo.ItemContent, UriKind.Absolute);
                        LauncherVideo.Location = MediaLocationType.None;
                        LauncherVideo.Show();
                        Assist.Debug.TraceFormat("广告打开视频，URL={0}", ADInfo.ItemContent);
                        break;
                    case 4:
                        // Clears the audio host so only one MediaElement is in the tree; the
                        // element must be in the tree to play.
                        adBox.Children.Clear();

                        // This wait indicator ends in media_CurrentStateChanged once playback
                        // reaches Playing, or in Finished.
                        Ctrl_ProcessWait.Begin("正在加载音频信息");

                        media = new MediaElement();
                        media.CurrentStateChanged += new RoutedEventHandler(media_CurrentStateChanged);
                        media.Name = "MediaElement";
                        media.Source = new Uri(ADInfo.ItemContent, UriKind.Absolute);
                        adBox.Children.Add(media);
                        media.Play();

                        Assist.Debug.TraceFormat("广告打开音乐，Mp3 URL={0}", media.Source);
                        break;
                    case 5:
                        // The content is escaped so it travels as a single query value to the
                        // in-app page.
                        nav.Navigate(new Uri(@"/ADInternalUrl.xaml?ADInternalUrl=" + Uri.EscapeDataString(ADInfo.ItemContent), UriKind.Relative));
                        Assist.Debug.TraceFormat("广告打开网页，URL={0}", ADInfo.ItemContent);
                        break;
                }
            }
            catch
            {
                MessageBox.Show("打开失败");
            }
        }

        /// <summary>
        /// A release counts as a tap only if the finger moved less than 80 pixels horizontally
        /// since the press: pressing at X 100 and releasing at 150 opens the hotspot, while
        /// releasing at 200 is taken as a swipe and ignored.
        /// </summary>
        private void ImageControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Math.Abs(e.GetPosition(null).X - ClickPoint.X) < 80)
            {
                Image img = sender as Image;
                HotPointClick(img.Tag as ADItem);
            }
        }

        /// <summary>
        /// The latest audio element; Finished stops it and detaches its handler.
        /// </summary>
        private MediaElement media;

        private void media_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            MediaElement ObjMedia = sender as MediaElement;
            if (ObjMedia.CurrentState == MediaElementState.Playing)
            {
                Ctrl_ProcessWait.End();
            }
        }

        private void BorderControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Math.Abs(e.GetPosition(null).X - ClickPoint.X) < 80)
            {
                Border ad = sender as Border;
                HotPointClick(ad.Tag as ADItem);
            }
        }

        /// <summary>
        /// One press position is shared by all hotspots; each press overwrites it before the
        /// matching release reads it.
        /// </summary>
        Point ClickPoint;//热点点击判断
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ClickPoint = e.GetPosition(null);
        }

        /// <summary>
        /// Raised with a zero-based page index when a type 0 hotspot targets the magazine being
        /// read.
        /// </summary>
        public delegate void PageIndexChangeEvent(int Pageindex);
        private PageIndexChangeEvent PageChange;
        public event PageIndexChangeEvent OnPageIndexChangeEvent
        {
            add { PageChange += value; }
            remove { PageChange -= value; }
        }
        #endregion

        #region 对外方法
        /// <summary>
        /// 保存状态
        /// </summary>
        public void SaveStatus()
        {
            if (objADlog != null)
            {
                objADlog.SaveStatus();
            }
        }

        /// <summary>
        /// 上传保存的状态
        /// </summary>
        /// <param name="MagID"></param>
        public void UploadADShowInfo(int MagID)
        {
            if (objADlog != null)
            {
                objADlog.UploadADShowInfo(MagID);
            }
        }
        #endregion
    }
}
