using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using QUAVERIA.Phone.BLLib;
using QUAVERIA.Phone.BLLib.Data;
using QUAVERIA.Phone.BLLib.DataModel;

namespace QUAVERIA.Phone.Phone7Client
{
    public partial class ChannelList : PhoneApplicationPage
    {
        public ChannelList()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The wait indicator stays up until the load ends, with or without success.
            this.Ctrl_ProcessWait.Begin();
            getIndex objGetIndex = new getIndex(App.InterfaceUrlRoot, App.UrlParameter);
            objGetIndex.OnCompleteEvent += new Assist.Event.CompleteEventHander(objGetIndex_OnCompleteEvent);
            objGetIndex.loadData(true);
        }

        private void objGetIndex_OnCompleteEvent(object Sender, Assist.Event.iCompleteEventArgs e)
        {
            // On failure the list is left unbound and the user is told.
            if (e.Success)
            {
                this.lstNode.DataContext = (Sender as getIndex).NodeList;
                this.Ctrl_ProcessWait.End();
            }
            else
            {
                this.Ctrl_ProcessWait.End();
                MessageBox.Show("获取杂志分类失败，请检查网络");
            }
        }

        private void lstNode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                NodeModel node = e.AddedItems[0] as NodeModel;
                int intNodeID = node.NodeID;

                // Cleared before navigating so that returning to this page can reselect the same
                // channel. The resulting SelectionChanged has no added items and is skipped.
                lstNode.SelectedIndex = -1;
                // NodeName is escaped, so BrandList reads whatever text the channel name holds.
                base.NavigationService.Navigate(new Uri("/BrandList.xaml?NodeID=" + intNodeID + "&ChannelName=" + Uri.EscapeDataString(node.NodeName), UriKind.Relative));
            }
        }
    }
}
