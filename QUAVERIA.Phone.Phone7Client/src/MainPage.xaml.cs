/*
 * Home panorama that signs in, then loads the home-page data and fills its lists. The constructor
 * starts the login and dims and disables the panorama. The login completion stores
 * App.UrlParameter, may offer a marketplace update, and starts the index load. The index load's
 * completion re-enables the panorama, binds the hot, new and top magazine lists and starts the
 * recent-article load. Selection and application-bar handlers only navigate to other pages,
 * passing MagID, or MagID and ArticleID, in the query string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using QUAVERIA.Phone.BLLib.Data;
using Assist.Ctrl;
using Assist;
using Microsoft.Phone.Tasks;
using QUAVERIA.Phone.BLLib;
using QUAVERIA.Phone.BLLib.Ctrl;

namespace QUAVERIA.Phone.Phone7Client
{
    public partial class MainPage:PhoneApplicationPage
    {

        public MainPage()
        {
            InitializeComponent();
            // FirstPage becomes the panorama item shown first.
            MainPanoama.DefaultItem = FirstPage;
            CtrHotMags.OnTouchClickEvent += new BLLib.Ctrl.HotMags.TouchClickEvent(CtrHotMags_OnTouchClickEvent);

            // The login's completion handler chains the index load, so everything else on the page
            // waits for sign-in to report back.
            QUAVERIA.Phone.BLLib.Data.Login objLogin = new BLLib.Data.Login(App.InterfaceUrlRoot, App.Version, App.Version);
            objLogin.OnCompleteEvent += new Assist.Event.CompleteEventHander(objLogin_OnCompleteEvent);
            Debug.Trace("开始登录");
            objLogin.UserLogin();
            // The panorama stays half transparent and disabled until GetIndexData_OnCompleteEvent
            // sets Opacity 1 and IsEnabled true.
            this.MainPanoama.Opacity = 0.5;
            this.MainPanoama.IsEnabled = false;
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Whatever its value on entry, App.LoadNew is true after this handler.
            if (!App.LoadNew)
            {
                App.LoadNew = true;
            }
        }

        /// <summary>
        /// Runs on success and on failure: UrlParameter is set from e.StrContent either way, and the
        /// index load below starts even when sign-in failed.
        /// </summary>
        private void objLogin_OnCompleteEvent(object Sender, Assist.Event.iCompleteEventArgs e)
        {
            App.UrlParameter = e.StrContent;
            if (e.Success)
            {
                Debug.Trace("登录成功");
                BLLib.Data.Login objLogin = Sender as BLLib.Data.Login;
                // Only a successful sign-in can offer an update. UpdateType 0 asks with OK and
                // Cancel and opens the marketplace page only on OK. UpdateType 1 shows an OK-only
                // message and then always opens it.
                if (objLogin.isUpdateInfo)
                {
                    if (objLogin.UpdateType == 0)
                    {
                        if (MessageBox.Show(objLogin.UpdateMsg, "发现新版本", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            var marketplaceDetailTask = new MarketplaceDetailTask();
                            //将ContentType属性设为Application
                            marketplaceDetailTask.ContentType =
                            MarketplaceContentType.Applications;
                            // 将要显示的应用程序产品ID赋给ContentIdentifier属性  
                            marketplaceDetailTask.ContentIdentifier =objLogin.ContentIdentifier;
                            // ContentIdentifier comes from the login response, so the marketplace
                            // page shown is the one the server names.
                            marketplaceDetailTask.Show();

                        }
                    }
                    else if (objLogin.UpdateType == 1)
                    {
                        MessageBox.Show(objLogin.UpdateMsg, "发现最新版本", MessageBoxButton.OK);
                        var marketplaceDetailTask = new MarketplaceDetailTask();
                        //将ContentType属性设为Application
                        marketplaceDetailTask.ContentType =
                        MarketplaceContentType.Applications;
                        // 将要显示的应用程序产品ID赋给ContentIdentifier属性  
                        marketplaceDetailTask.ContentIdentifier = objLogin.ContentIdentifier;
                        marketplaceDetailTask.Show();              
                    }
                }
            }
            this.Ctrl_ProcessWait.Begin();
            // The index loader is built after UrlParameter has been set above, so it carries
            // whatever the login returned.
            QUAVERIA.Phone.BLLib.Data.getIndex objGetIndex = new BLLib.Data.getIndex(App.InterfaceUrlRoot, App.UrlParameter);
            objGetIndex.OnCompleteEvent += new Assist.Event.CompleteEventHander(GetIndexData_OnCompleteEvent);
            Debug.Trace("加载首页信息");
            // loadData gets false when a network is available and true when there is none.
            if (Assist.Net.NetworkStatus.HasNetwork)
            {
                objGetIndex.loadData(false);
            }
            else
            {
                objGetIndex.loadData(true);
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Any answer but OK cancels the back navigation. base.OnBackKeyPress runs in both
            // cases.
            if (MessageBox.Show("确定要退出吗?", "退出", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                e.Cancel = true;
            }
            base.OnBackKeyPress(e);


        }

        /// <summary>
        /// Runs without checking e.Success: the panorama is enabled and the lists are bound
        /// whatever the load returned.
        /// </summary>
        private void GetIndexData_OnCompleteEvent(object Sender, Assist.Event.iCompleteEventArgs e)
        {
            Debug.Trace("加载首页信息完成");
            this.MainPanoama.Opacity = 1;
            this.MainPanoama.IsEnabled = true;
            this.ApplicationBar.IsVisible = true;
            this.Ctrl_ProcessWait.End();
            // The cast assumes the event comes from a getIndex; any other sender throws here.
            BLLib.Data.getIndex objGetIndex = (QUAVERIA.Phone.BLLib.Data.getIndex)Sender;
            // Removing a new delegate works because delegates compare equal when their target and
            // method match. This detaches the handler from that loader.
            objGetIndex.OnCompleteEvent -= new Assist.Event.CompleteEventHander(GetIndexData_OnCompleteEvent);

            CtrHotMags.Bind(objGetIndex.refiningList);

            var objReadArticle = new GetArticleList(App.InterfaceUrlRoot, App.UrlParameter);
            // The recent-article list is loaded without a completion handler and bound straight
            // after Load returns.
            objReadArticle.Load();
            this.lstArticleRead.DataContext = objReadArticle.ArticleModelList;
            this.lstNewMag.DataContext = objGetIndex.newmagList;
            this.lstTopMag.DataContext = objGetIndex.TopMagList;

        }


        private void CtrHotMags_OnTouchClickEvent(int MagID)
        {
            // Hot-magazine taps open the reader on the tapped magazine's ID.
            NavigationService.Navigate(new Uri("/Reader.xaml?MagID=" + MagID, UriKind.Relative));
        }

        private void CtrHotMags_OnMouseClickEvent(int MagID)
        {
            NavigationService.Navigate(new Uri("/Reader.xaml?MagID=" + MagID, UriKind.Relative));
        }

        private void lstNewMag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var Mag = e.AddedItems[0] as BLLib.DataModel.Magazine;
                var MagID = Mag.MagID;
                // Clearing the selection lets the same magazine be tapped again; the empty
                // SelectionChanged this raises is skipped by the Count check.
                this.lstNewMag.SelectedIndex = -1;
                NavigationService.Navigate(new Uri("/Reader.xaml?MagID=" + MagID, UriKind.Relative));
            }
        }

        private void lstArticleRead_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var ArticleModel = e.AddedItems[0] as BLLib.DataModel.ArticleModel;
                this.lstArticleRead.SelectedIndex = -1;
                // The article reader gets both the magazine and article IDs in the query string.
                NavigationService.Navigate(new Uri("/ReadArticleOnline.xaml?MagID=" + ArticleModel.MagID
                                                                            + "&ArticleID=" + ArticleModel.ArticleID, UriKind.Relative));
            }
        }

        private void hlinktest_Click(object sender, RoutedEventArgs e)
        {
            // This link and the settings button below both open Config_Intro.xaml.
            NavigationService.Navigate(new Uri("/Config/Config_Intro.xaml", UriKind.Relative));
        }

        private void AppBar_zsfl_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/ChannelList.xaml", UriKind.Relative));
        }

        private void AppBar_zjyd_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/ReadList.xaml", UriKind.Relative));
        }

        private void AppBar_zzscj_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/MagCollect.xaml", UriKind.Relative));
        }

        private void AppBar_xtsz_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Config/Config_Intro.xaml", UriKind.Relative));
        }

        private void AppBar_gy_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
        }


    }
}
