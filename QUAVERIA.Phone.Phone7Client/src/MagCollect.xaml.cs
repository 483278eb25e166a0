/*
 * Shows the saved magazines: on load it asks MagCollect for a list with GetList(30) and binds the
 * result. Choosing a magazine opens Reader with its MagID.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace QUAVERIA.Phone.Phone7Client
{
    public partial class MagCollect : PhoneApplicationPage
    {
        public MagCollect()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            BLLib.Data.MagCollect objMagCollect = new BLLib.Data.MagCollect();
            objMagCollect.GetList(30);
            this.lstMagCollect.DataContext = objMagCollect.MagCollectList;
        }

        private void lstMagCollect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count <= 0)
                return;

            BLLib.DataModel.Magazine tmpmag = e.AddedItems[0] as BLLib.DataModel.Magazine;
            int MagID = tmpmag.MagID;

            // Clearing the selection re-raises SelectionChanged with no added items, which the
            // check above ignores, and lets the same magazine be opened again.
            this.lstMagCollect.SelectedIndex = -1;
            base.NavigationService.Navigate(new Uri("/Reader.xaml?MagID=" + MagID, UriKind.Relative));
        }
    }
}
