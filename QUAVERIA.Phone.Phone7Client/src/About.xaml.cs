/*
 * Runs the About page: on load it writes the executing assembly's version into txtVer. Tapping one
 * of four text elements hands off to the phone's browser or dialer through a launcher task.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace QUAVERIA.Phone.Phone7Client
{
    public partial class About : PhoneApplicationPage
    {
        public About()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            Version ver = new System.Reflection.AssemblyName(System.Reflection.Assembly.GetExecutingAssembly().FullName).Version;
            txtVer.Text = "软件版本号：" + ver.ToString();
        }

        private void txt3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each tap builds a new launcher task, and Show() passes control to the browser with
            // the fixed address.
            Microsoft.Phone.Tasks.WebBrowserTask task = new Microsoft.Phone.Tasks.WebBrowserTask();
            task.URL = "http://www.magazine.example";
            task.Show();
        }

        private void txt4_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Microsoft.Phone.Tasks.WebBrowserTask task = new Microsoft.Phone.Tasks.WebBrowserTask();
            task.URL = "http://wap.magazine.example/iphone/main";
            task.Show();
        }

        private void txt2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Show() opens the dialer with the number filled in; the user still confirms before
            // the call is placed.
            Microsoft.Phone.Tasks.PhoneCallTask task = new Microsoft.Phone.Tasks.PhoneCallTask();
            task.PhoneNumber = "4000000000";
            task.Show();
        }

        private void txt1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Microsoft.Phone.Tasks.PhoneCallTask task = new Microsoft.Phone.Tasks.PhoneCallTask();
            task.PhoneNumber = "860000000000";
            task.Show();
        }
    }
}
