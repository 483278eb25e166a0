/*
 * Shows one magazine's details, contents and related magazines, and can cache its article images.
 * Load starts two fetches, GetView for the details and VMAG for the magazine body. CompleteOnce
 * counts their completion events in LastTask and restores the page only after both succeed; if
 * either fails it shows an error and goes back. CurrentMagID tells a first arrival from a return
 * to the same page instance. RuntimeStatus carries the buffering flag across navigation:
 * OnNavigatingFrom saves or clears it, Loaded reads it back, and CompleteOnce restarts buffering
 * when it is set.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using QUAVERIA.Phone.BLLib.Data;
using QUAVERIA.Phone.BLLib.DataModel;
using Assist;
using QUAVERIA.Phone.BLLib.Ctrl;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Assist.Event;


namespace QUAVERIA.Phone.Phone7Client
{
    public partial class Reader : PhoneApplicationPage
    {
        /// <summary>
        /// One GetView and one VMAG are created per page and reused by every Load, including
        /// switches to a related magazine.
        /// </summary>
        private QUAVERIA.Phone.BLLib.Data.GetView objGetView;
        QUAVERIA.Phone.BLLib.Data.VMAG objVmag = null;
        int CurrentMagID = 0;
        /// <summary>
        /// True while article images are being cached. The back key, navigation and CompleteOnce
        /// all act on it.
        /// </summary>
        private bool IsBufferMag = false;

        public Reader()
        {
            // Both loaders take App.UrlParameter as it is when the page is constructed.
            objVmag = new QUAVERIA.Phone.BLLib.Data.VMAG(App.InterfaceUrlRoot, App.UrlParameter, App.ArticleImageUrlRoot);
            objGetView = new QUAVERIA.Phone.BLLib.Data.GetView(App.InterfaceUrlRoot, App.UrlParameter);
            objGetView.OnCompleteEvent += new Assist.Event.CompleteEventHander(objGetView_OnCompleteEvent);
            objVmag.OnCompleteEvent += new Assist.Event.CompleteEventHander(objVmag_OnCompleteEvent);
            objVmag.OnLoadArticlePercent += new VMAG.LoadArticlePercent(objVmag_OnLoadArticlePercent);
            InitializeComponent();
            // The application bar stays hidden until both loads complete or the page returns to an
            // already loaded magazine.
            this.ApplicationBar.IsVisible = false;
        }

        private void objVmag_OnLoadArticlePercent(int Percent)
        {
            // Buffering progress arrives here. At 100 percent or more the magazine is recorded as
            // downloaded, with the first article's picture as its image, which requires Articles
            // to be non-empty.
            this.Ctrl_ProcessWait.ProcessUpdate("已经缓存杂志" + Percent + "%", Percent);
            if (Percent >= 100)
            {
                new MagDownloadList().RecordOnce(objVmag.VMagazine.MagID, objVmag.VMagazine.MagName, objVmag.VMagazine.Articles[0].ArticlePicFullURL);

                this.Ctrl_ProcessWait.ProcessEnd();
                this.PivMag.Opacity = 1;
                // Clearing the flag here means a later OnNavigatingFrom saves false, so returning
                // to the page does not restart buffering.
                this.IsBufferMag = false;
                this.PivMag.IsEnabled = true;
                (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = true;
                (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = true;
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            int MagID = 0;
            // On a return to the same instance CurrentMagID is still set. Load then sees an
            // unchanged ID and only restores the UI instead of fetching again.
            if (this.CurrentMagID == 0)//如果CurrentMagID等于0,代表进入的出入的方式是非切换杂志
            {
                //获取传入的ID
                //如果不存在，使用默认ID0        
                if (this.NavigationContext.QueryString.ContainsKey("MagID"))
                {
                    MagID = int.Parse(this.NavigationContext.QueryString["MagID"]);
                }

            }
            else
            {
                MagID = this.CurrentMagID;
            }
            this.Load(MagID);
            // The flag is read after Load has been called. A completion arriving after this line
            // sees the restored value and resumes buffering in CompleteOnce.
            this.IsBufferMag = Assist.IO.RuntimeStatus.Get<bool>(Assist.IO.RuntimeStatus.Key_IsBufferMag, false);
        }
        /// <summary>
        /// Called on back navigation. It drops the saved MagID, buffering flag and page index, and
        /// every key starting with the ReaderBackPageIndex_ prefix.
        /// </summary>
        private void CleanStatus()
        {

            Assist.IO.RuntimeStatus.Remove(Assist.IO.RuntimeStatus.Key_MagID);
            Assist.IO.RuntimeStatus.Remove(Assist.IO.RuntimeStatus.Key_IsBufferMag);
            Assist.IO.RuntimeStatus.Remove(Assist.IO.RuntimeStatus.Key_PageIndex);
            Assist.IO.RuntimeStatus.RemoveByStartsWith(Assist.IO.RuntimeStatus.Key_ReaderBackPageIndex_);
        }

        private void Load(int MagID)
        {
            // Example: first arrival with MagID 5 sets CurrentMagID from 0 to 5 and fetches. A
            // later Loaded passes 5 again, which takes the else branch below.
            if (this.CurrentMagID != MagID)
            {
                this.CurrentMagID = MagID;
                this.PivMag.Opacity = 0.2;
                this.PivMag.IsEnabled = false;
                this.Ctrl_ProcessWait.Begin();
                // Two completions are needed, one from objGetView and one from objVmag, before
                // CompleteOnce restores the page.
                this.LastTask = 2;
                if (MagID == 0)
                {
                    // A MagID of 0 counts as a failure, which shows the error and goes back; nothing
                    // is fetched.
                    this.CompleteOnce(false);
                    return;
                }
                // Every detail label is bound to the same MagInfo object right after Get is
                // called.
                objGetView.Get(MagID);
                this.MagCoverImg.DataContext = objGetView.MagInfo;
                this.lblMagBread.DataContext = objGetView.MagInfo;
                this.lblMagISSN.DataContext = objGetView.MagInfo;
                this.lblBlowerTimes.DataContext = objGetView.MagInfo;
                this.lblChannel.DataContext = objGetView.MagInfo;
                this.lblOnLineDate.DataContext = objGetView.MagInfo;
                this.lblSize.DataContext = objGetView.MagInfo;
                this.lblSummary.DataContext = objGetView.MagInfo;
                this.lstRelative.DataContext = objGetView.RelativeMagList;

                objVmag.GetVMAGByID(MagID);
                // The contents list is bound to VMagazine.Indexs as it stands once GetVMAGByID
                // returns.
                this.MagIndex.DataContext = objVmag.VMagazine.Indexs;
            }
            else
            {
                this.PivMag.Opacity = 1;
                this.PivMag.IsEnabled = true;
                this.ApplicationBar.IsVisible = true;
                this.Ctrl_ProcessWait.End();
            }
        }


        private void objGetView_OnCompleteEvent(object Sender, Assist.Event.iCompleteEventArgs e)
        {
            // The title set here is replaced by VMagazine.MagName when CompleteOnce sees the last
            // success.
            this.PivMag.Title = objGetView.MagInfo.MagName + objGetView.MagInfo.ISSN;
            CompleteOnce(e.Success);
        }

        private void objVmag_OnCompleteEvent(object Sender, Assist.Event.iCompleteEventArgs e)
        {
            CompleteOnce(e.Success);
        }
        /// <summary>
        /// Counts the completion events still outstanding for the current Load; Load sets it to 2
        /// and CompleteOnce counts it down.
        /// </summary>
        private int LastTask = 2;
        /// <summary>
        /// 多次事件处理，表示当所有该被处理的事件处理完成时才执行
        /// </summary>
        private void CompleteOnce(bool Success)
        {
            // Once the page is restored or a failure has been shown, later completions do nothing.
            if (this.LastTask <= 0)
                return;
            // Example: two successes take LastTask from 2 to 1, then to 0, and only the second
            // restores the page. A failure at any point sets it to 0 and leaves.
            if (Success)
            {
                LastTask--;
                if (this.LastTask <= 0)
                {
                    #region 事件处理区域
                    Ctrl_ProcessWait.End();
                    this.PivMag.Opacity = 1;
                    this.PivMag.IsEnabled = true;
                    this.PivMag.Title = objVmag.VMagazine.MagName;
                    // Clamped to 0 so that an extra completion is ignored.
                    this.LastTask = 0;
                    this.ApplicationBar.IsVisible = true;
                    // IsBufferMag may have been restored from RuntimeStatus in Loaded, so
                    // buffering resumes once the magazine is loaded.
                    if (IsBufferMag)
                    {
                        BufferMag();
                    }
                    #endregion
                }
            }
            else
            {
                this.LastTask = 0;
                MessageBox.Show("获取杂志失败，请检查网络");
                // Leaving the page runs OnNavigatingFrom, which stops buffering and clears the
                // saved state for a back navigation.
                this.NavigationService.GoBack();
            }
        }


        /// <summary>
        /// PageIndex is zero-based; the cover and the start button pass 0.
        /// </summary>
        private void ReadMag(int MagID, int PageIndex)
        {
            NavigationService.Navigate(new Uri("/ReadArticleOnline.xaml?MagID=" + MagID + "&PageIndex=" + PageIndex, UriKind.Relative));
        }

        private Point MagCoverImgClickPoint;
        private void MagCoverImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The position is taken relative to the whole page, so it is comparable with the
            // release point in MouseLeftButtonUp.
            this.MagCoverImgClickPoint = e.GetPosition(null);
        }

        private void MagCoverImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var EndPoint = e.GetPosition(null);
            double Distance = Math.Abs(EndPoint.X - this.MagCoverImgClickPoint.X);
            // A horizontal movement over 80 pixels counts as a swipe, not a tap, and the reader
            // does not open; vertical movement is ignored.
            if (Distance > 80)
            {
                e.Handled = true;
                return;
            }
            ReadMag(this.CurrentMagID, 0);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // While buffering, the first back press only stops it and restores the page;
            // navigation is cancelled, so a second press is needed to leave.
            if (this.IsBufferMag)
            {
                objVmag.BreakBufferingImage();
                Ctrl_ProcessWait.End();
                ApplicationBarIconButton appBarBuffer = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                appBarBuffer.IsEnabled = true;
                ApplicationBarIconButton appRead = this.ApplicationBar.Buttons[1] as ApplicationBarIconButton;
                appRead.IsEnabled = true;
                e.Cancel = true;
                this.PivMag.IsEnabled = true;
                this.PivMag.Opacity = 1;
                this.IsBufferMag = false;
            }
            base.OnBackKeyPress(e);
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {

            // Leaving backwards forgets the reader's saved state, so the next visit starts fresh.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                this.CleanStatus();
            }
            else if (e.Uri.OriginalString.StartsWith("app://"))//如果是创建其他页面，表示暂时离开当前页面，需要保存一些数据
            {
                //保存状态信息
                Assist.IO.RuntimeStatus.Set<bool>(Assist.IO.RuntimeStatus.Key_IsBufferMag, this.IsBufferMag);
            }
            else
            {
                Assist.IO.RuntimeStatus.Remove(Assist.IO.RuntimeStatus.Key_IsBufferMag);
            }
            if (objVmag != null)
            {
                // Buffering is stopped on every navigation away, whichever branch ran above.
                objVmag.BreakBufferingImage();
            }


            base.OnNavigatingFrom(e);
        }



        private void MagIndex_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var index = e.AddedItems[0] as BLLib.DataModel.IndexModel;
                // PageNum is text and is parsed here. For example, "3" opens PageIndex 2, because
                // the contents list numbers pages from 1.
                int PageIndex = int.Parse(index.PageNum);
                this.MagIndex.SelectedIndex = -1;

                ReadMag(this.CurrentMagID, PageIndex - 1);
            }
        }

        private void lstRelative_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var Mag = e.AddedItems[0] as BLLib.DataModel.Magazine;
                var MagID = Mag.MagID;
                if (objVmag != null)
                {
                    // Buffering for the current magazine is stopped before Load switches both
                    // loaders to the related one.
                    objVmag.BreakBufferingImage();
                }
                Load(MagID);
                this.lstRelative.SelectedIndex = -1;
            }
        }

        private void appBarBtnBeginReader_Click(object sender, EventArgs e)
        {
            ReadMag(this.CurrentMagID, 0);
        }

        private void appBarBtnFavort_Click(object sender, EventArgs e)
        {
            BLLib.Data.MagCollect objMagCollect = new BLLib.Data.MagCollect();
            VMagazineModel vmag = objVmag.VMagazine;
            // Articles must have at least one entry, since the first article's picture becomes the
            // favourite's image.
            objMagCollect.RecordOnce(vmag.MagID, vmag.MagName, vmag.Articles[0].ArticlePicFullURL);
            MessageBox.Show(vmag.MagName + " 已添加到收藏夹");
        }

        private void appBarBufferMag_Click(object sender, EventArgs e)
        {
            BufferMag();
        }

        private void BufferMag()
        {
            // Dims the pivot and disables the buffer button, the read button and the pivot. The
            // progress handler re-enables them at 100 percent, and the back key re-enables them
            // when buffering is stopped.
            this.PivMag.Opacity = 0.2;
            ApplicationBarIconButton appBarBuffer = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            appBarBuffer.IsEnabled = false;
            ApplicationBarIconButton appRead = this.ApplicationBar.Buttons[1] as ApplicationBarIconButton;
            appRead.IsEnabled = false;
            this.PivMag.IsEnabled = false;
            this.Ctrl_ProcessWait.ProcessBegin();
            // LoadArticleImage(0) and setting IsBufferMag are deferred through UIHelper.SetTimeout
            // with a 200 millisecond delay.
            Assist.Ctrl.UIHelper.SetTimeout(200, () =>
            {
                objVmag.LoadArticleImage(0);
                this.IsBufferMag = true;
            });
        }

        private void MagCoverImg_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            Assist.Ctrl.TiltEffect.TryMyStartTiltEffect(sender as FrameworkElement, e);
        }
    }
}
