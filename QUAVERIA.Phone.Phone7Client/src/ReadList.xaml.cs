/*
 * Lists up to 100 entries from the read log and opens the reader for whichever magazine the user
 * taps. Loading is asynchronous: the list is bound only when ReadLog raises its completion event,
 * and the binding happens whether or not that event reports success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using QUAVERIA.Phone.BLLib;
using QUAVERIA.Phone.BLLib.Data;
using QUAVERIA.Phone.BLLib.DataModel;

namespace QUAVERIA.Phone.Phone7Client
{
    public partial class ReadList : PhoneApplicationPage
    {
        public ReadList()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            ReadLog objReadLog = new ReadLog();
            objReadLog.OnCompleteEvent += new Assist.Event.CompleteEventHander(objReadLog_OnCompleteEvent);
            objReadLog.GetList(100);
        }

        private void objReadLog_OnCompleteEvent(object Sender, Assist.Event.iCompleteEventArgs e)
        {
            this.lstMagRead.DataContext = (Sender as ReadLog).ReadLogList;
        }

        private void lstMagRead_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                int MagID = (e.AddedItems[0] as Magazine).MagID;

                base.NavigationService.Navigate(new Uri("/Reader.xaml?MagID=" + MagID, UriKind.Relative));

                // Clearing the selection lets the same entry be tapped again on return; the
                // handler then runs again with no added items and does nothing.
                lstMagRead.SelectedIndex = -1;
            }
        }
    }
}
