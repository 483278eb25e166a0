/*
 * Shows one magazine as a tappable tile. Bind fills the name and ISSN text, records the ID and
 * starts an asynchronous cover download, and the cover image stays collapsed until that download
 * succeeds. A tap that ends without inertia raises OnTouchClickEvent with the bound MagID, while
 * ManipulationStarted only starts the tilt effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using QUAVERIA.Phone.BLLib.DataModel;
using Assist.Net;
using Assist.Event;
using Assist.Ctrl;

namespace QUAVERIA.Phone.BLLib.Ctrl
{
    public partial class HotMag : UserControl
    {
        /// <summary>
        /// Handlers receive the MagID the tile held when it was tapped.
        /// </summary>
        public delegate void TouchClickEvent(int MagID);
        public event TouchClickEvent OnTouchClickEvent;


        #region 属性

        /// <summary>
        /// 杂志编号
        /// </summary>
        public int MagID { get; set; }

        #endregion
        /// <summary>
        /// 构造
        /// </summary>
        public HotMag()
        {
            InitializeComponent();

            // Cleared and hidden so a tile that has not been bound shows no designer text and no
            // empty image area.
            this.txtMagName.Text = string.Empty;
            this.txtNum.Text = string.Empty;
            this.ImgMagCover.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void Bind(Magazine Mag)
        {
            ImageLoader objImageLoader = new ImageLoader();
            // A new loader is created on each call, so if Bind runs twice, whichever download
            // finishes last sets the cover.
            objImageLoader.OnCompleteEvent += new CompleteEventHander(objImageLoader_OnCompleteEvent);
            objImageLoader.Load(Mag.MagCoverUrl,-1, 3, "Temp");

            this.txtMagName.Text = Mag.MagName;
            this.txtNum.Text = Mag.ISSN;
            this.MagID = Mag.MagID;
        }

        void objImageLoader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            if (e.Success)
            {
                ImgMagCover.DataContext = e.ObjContent as System.Windows.Media.Imaging.BitmapImage;
                this.ImgMagCover.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void UserControl_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            TiltEffect.TryMyStartTiltEffect(sender as FrameworkElement, e);
        }

        private void UserControl_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Inertial completions come from flicks and drags, so only a release without inertia
            // on a hit-test-visible container counts as a tap. Marking it handled stops the routed
            // event from reaching ordinary handlers further up.
            if (e.ManipulationContainer.IsHitTestVisible && e.IsInertial == false)
            {
                if (OnTouchClickEvent != null)
                    OnTouchClickEvent(this.MagID);

                e.Handled = true;
            }
        }

    }
}
