/*
 * Lists the magazines of one brand and opens the reader for the one the user taps. On load the
 * page reads BrandID, ChannelName and BrandName from the navigation query string and shows the two
 * names as titles. For a positive BrandID it starts a GetMaglist load and binds its MagModelList
 * to lstBrand. The wait indicator started on load is ended by the loader's completion event.
 * Selecting a list item navigates to Reader.xaml with that magazine's MagID.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using QUAVERIA.Phone.BLLib.Data;
using QUAVERIA.Phone.BLLib.DataModel;
using Assist;
using QUAVERIA.Phone.BLLib.Ctrl;

namespace QUAVERIA.Phone.Phone7Client
{
    public partial class MagList : PhoneApplicationPage
    {
        private int BrandID;
        private QUAVERIA.Phone.BLLib.Data.GetMaglist objGetMaglist;
        public MagList()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {

            this.Ctrl_ProcessWait.Begin();
            // A missing BrandID becomes -1, so the check below skips the load. ChannelName and
            // BrandName are read with the dictionary indexer, so both keys must be present or it
            // throws.
            BrandID = this.NavigationContext.QueryString.ContainsKey("BrandID") ? int.Parse(this.NavigationContext.QueryString["BrandID"]) : -1;
            string ChannelName = this.NavigationContext.QueryString["ChannelName"];
            this.ApplicationTitle.Text = ChannelName;
            string BrandName = this.NavigationContext.QueryString["BrandName"];
            this.PageTitle.Text = BrandName;
            if (BrandID > 0)
            {
                QUAVERIA.Phone.BLLib.Data.GetMaglist objGetMaglist = new QUAVERIA.Phone.BLLib.Data.GetMaglist(App.InterfaceUrlRoot, App.UrlParameter);
                objGetMaglist.OnCompleteEvent += new Assist.Event.CompleteEventHander(objGetMaglist_OnCompleteEvent);
                objGetMaglist.Load(BrandID, 0, 20);
                // The list is bound as soon as Load returns, not in the completion handler, which
                // only ends the wait indicator.
                this.lstBrand.DataContext = objGetMaglist.MagModelList;
            }
        }

        private void objGetMaglist_OnCompleteEvent(object Sender, Assist.Event.iCompleteEventArgs e)
        {
            this.Ctrl_ProcessWait.End();
        }

        private void lstBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var Mag = e.AddedItems[0] as BLLib.DataModel.Magazine;
                var MagID = Mag.MagID;
                // Resetting the selection lets the same item be tapped again. It raises
                // SelectionChanged once more with no added items, and the Count check above
                // ignores that call.
                this.lstBrand.SelectedIndex = -1;
                NavigationService.Navigate(new Uri("/Reader.xaml?MagID=" + MagID, UriKind.Relative));
            }
        }


        private void lstBrand_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var scrollViewer = FindChildOfType<ScrollViewer>(lstBrand);
            if (scrollViewer == null)
            {
                // Throws when lstBrand's visual tree holds no ScrollViewer, for example before its
                // template is applied.
                throw new InvalidOperationException("erro");
            }
            double offset = scrollViewer.VerticalOffset;
            double extent = scrollViewer.ScrollableHeight;

        }


        /// <summary>
        /// Breadth-first search of the visual tree below root that returns the first element of
        /// type T, or null if there is none. The root itself is never tested. Each level is scanned
        /// from the last child index to the first, so among siblings the highest index wins. A
        /// match returns at once, so its subtree is never visited.
        /// </summary>
        private static T FindChildOfType<T>(DependencyObject root) where T : class
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                for (int i = System.Windows.Media.VisualTreeHelper.GetChildrenCount(current) - 1; 0 <= i; i--)
                {
                    var child = System.Windows.Media.VisualTreeHelper.GetChild(current, i);
                    var typedChild = child as T;
                    if (typedChild != null)
                    {
                        return typedChild;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
