/*
 * Lists the downloaded magazines. On load, a MagDownloadList fetches up to 50 entries into its
 * DataList, which the page keeps and binds to the list box. Its completion event then switches
 * between the list and an empty-state tip. Tapping an item opens the reader for that magazine, and
 * the context menu removes one entry both through a MagDownloadList and from the bound collection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Collections.ObjectModel;

using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

using Assist.Event;
using QUAVERIA.Phone.BLLib.Data;
using QUAVERIA.Phone.BLLib.DataModel;

namespace QUAVERIA.Phone.Phone7Client
{
	public partial class DownloadMagList : PhoneApplicationPage
	{
        private ObservableCollection<Magazine> MagDownloadList;
		public DownloadMagList()
		{
			this.InitializeComponent();
		}

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            MagDownloadList objMagDownloadList = new MagDownloadList();
            objMagDownloadList.OnCompleteEvent += new CompleteEventHander(objMagDownloadList_OnCompleteEvent);
            objMagDownloadList.GetList(50);
            // The reference is taken as soon as GetList returns. The empty-list check waits until
            // OnCompleteEvent fires.
            MagDownloadList = objMagDownloadList.DataList;
            lstMagCollect.DataContext = MagDownloadList;
        }

        private void CheckCount(ObservableCollection<Magazine> MagDownList)
        {
            if (MagDownList.Count > 0)
            {
                txbListTips.Visibility = Visibility.Collapsed;
                lstMagCollect.Visibility = Visibility.Visible;
            }
            else
            {
                txbListTips.Visibility = Visibility.Visible;
                lstMagCollect.Visibility = Visibility.Collapsed;
            }
        }

        private void objMagDownloadList_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            MagDownloadList mdl = Sender as MagDownloadList;
            CheckCount(mdl.DataList);
        }

        private void lstMagCollect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                int magID = (e.AddedItems[0] as Magazine).MagID;
                // Clearing the selection lets the same item be tapped again. This raises
                // SelectionChanged once more with no added items, and the check above ignores that
                // call.
                lstMagCollect.SelectedIndex = -1;
                NavigationService.Navigate(new Uri("/Reader.xaml?MagID=" + magID, UriKind.Relative));
            }
        }

        private void ContextMenu_Del_Click(object sender, RoutedEventArgs e)
        {
            Magazine MagItem=(sender as Microsoft.Phone.Controls.MenuItem).DataContext as Magazine;
            MagDownloadList objMagDownloadList = new MagDownloadList();
            // Remove returns the entry's index, which is then applied to the page's collection, so
            // both must hold the magazines in the same order.
            int Index = objMagDownloadList.Remove(MagItem.MagID);
            MagDownloadList.RemoveAt(Index);
            lstMagCollect.ItemsSource = MagDownloadList;
            CheckCount(MagDownloadList);
        }

        private void ContextMenu_Del_ManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
            Assist.Ctrl.TiltEffect.TryMyStartTiltEffect(sender as System.Windows.FrameworkElement, e);
        }


   
	}
}
