/*
 * Lists the brands of one channel: on load it starts a wait indicator and asks GetBrandlist for
 * the brands of the NodeID from the query string. It binds the list to BrandModelList and stops
 * the indicator when the load reports completion. Choosing a brand opens MagList with the brand
 * id, channel name and brand name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace QUAVERIA.Phone.Phone7Client
{
    public partial class BrandList : PhoneApplicationPage
    {
        private string ChannelName;

        public BrandList()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.Ctrl_ProcessWait.Begin();
            // A missing NodeID becomes -1, while a present but non-numeric one makes int.Parse
            // throw. A missing ChannelName falls back to a fixed title, which is also what gets
            // passed on to MagList.
            int NodeID = (this.NavigationContext.QueryString.ContainsKey("NodeID") ? int.Parse(this.NavigationContext.QueryString["NodeID"]) : -1);
            this.ChannelName = this.NavigationContext.QueryString.ContainsKey("ChannelName") ? this.NavigationContext.QueryString["ChannelName"] : "杂类分类";
            this.PageTitle.Text = this.ChannelName;

            BLLib.Data.GetBrandlist objGetBrandlist=new BLLib.Data.GetBrandlist(App.InterfaceUrlRoot, App.UrlParameter);
            objGetBrandlist.OnCompleteEvent += new Assist.Event.CompleteEventHander(objGetBrandlist_OnCompleteEvent);
            objGetBrandlist.Load(NodeID);
            // Binding does not wait for OnCompleteEvent; that event only stops the wait indicator.
            this.lstBrand.DataContext = objGetBrandlist.BrandModelList;
        }

        private void objGetBrandlist_OnCompleteEvent(object Sender, Assist.Event.iCompleteEventArgs e)
        {
            this.Ctrl_ProcessWait.End();
        }

        private void lstBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex below raises this event again with no added items, and this
            // check ignores that second call.
            if (e.AddedItems.Count <= 0)
                return;

            BLLib.DataModel.BrandModel brandItem = e.AddedItems[0] as BLLib.DataModel.BrandModel;
            int BrandID = brandItem.BrandID;

            // Clearing the selection lets the same brand be chosen again after navigating back.
            this.lstBrand.SelectedIndex = -1;
            // The names are escaped, so a name holding '&' or '=' arrives whole.
            base.NavigationService.Navigate(new Uri("/MagList.xaml?BrandID=" + BrandID + "&ChannelName=" + Uri.EscapeDataString(this.ChannelName) + "&BrandName=" + Uri.EscapeDataString(brandItem.BrandName), UriKind.Relative));
        }
    }
}
