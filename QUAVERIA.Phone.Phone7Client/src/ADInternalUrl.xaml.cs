/*
 * Opens an ad address in an embedded browser on a page tinted with the reader background colour:
 * the page starts half transparent, Loaded navigates to the ADInternalUrl query value, and a
 * finished load makes the page opaque and ends the wait control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace QUAVERIA.Phone.Phone7Client
{
    public partial class ADInternalUrl : PhoneApplicationPage
    {
        public ADInternalUrl()
        {
            InitializeComponent();
            this.TitlePanel.Background = new SolidColorBrush(Assist.Common.GetColorByString(QUAVERIA.Phone.BLLib.Config.Theme.ReaderBackgroundColor));
            this.CanvasBody.Background = new SolidColorBrush(Assist.Common.GetColorByString(QUAVERIA.Phone.BLLib.Config.Theme.ReaderBackgroundColor));
            this.LayoutRoot.Background = new SolidColorBrush(Assist.Common.GetColorByString(QUAVERIA.Phone.BLLib.Config.Theme.ReaderBackgroundColor));
            // Stays at half opacity until myWeb_LoadCompleted sets it to 1.
            this.LayoutRoot.Opacity = 0.5;
            Ctrl_ProcessWait.IsEnabled = false;
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A missing key gives an empty string, which the absolute Uri constructor rejects;
                // the empty catch swallows that, so no navigation starts and the load handler is
                // never attached.
                string adUrl = NavigationContext.QueryString.ContainsKey("ADInternalUrl") == true ? NavigationContext.QueryString["ADInternalUrl"] : string.Empty;
                myWeb.Navigate(new System.Uri(adUrl, UriKind.Absolute));
                myWeb.LoadCompleted += new LoadCompletedEventHandler(myWeb_LoadCompleted);
            }
            catch
            {
            }
        }

        void myWeb_LoadCompleted(object sender, NavigationEventArgs e)
        {
            this.LayoutRoot.Opacity = 1;
            Ctrl_ProcessWait.End();
        }
    }
}
