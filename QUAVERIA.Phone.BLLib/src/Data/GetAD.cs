/*
 * Fetches the ad list for one magazine from a URL built from the root and magazine ID, and parses
 * the returned XML into two observable collections. Call loadData, then wait for OnCompleteEvent.
 * The loader's callback clears and refills both collections before raising the event with the
 * load's outcome. The ad collection keeps only some positions, while the item collection takes the
 * items nested under every ad. A failed load or any parse error raises the event with false, and
 * the collections may then be partly filled.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Assist.Net;
using Assist.Event;

using QUAVERIA.Phone.BLLib.DataModel;

namespace QUAVERIA.Phone.BLLib.Data
{
   
    public class GetAD : iCompleteEvent
    {
        public event CompleteEventHander OnCompleteEvent;
        /// <summary>
        /// Wraps the result in event args; the null check makes raising with no subscribers a
        /// no-op.
        /// </summary>
        private void CallOnComplete(bool _Success)
        {
            iCompleteEventArgs iArgs = new iCompleteEventArgs();
            iArgs.Success = _Success;
            if (OnCompleteEvent != null) OnCompleteEvent(this, iArgs);
        }

        public ObservableCollection<AD> ad = new ObservableCollection<AD>();
        public ObservableCollection<ADItem> aditem = new ObservableCollection<ADItem>();

        /// <summary>
        /// Set once by the constructor and reused by every loadData call.
        /// </summary>
        private string InterfaceADUrl;
        //接口
        public GetAD(string InterfaceUrlRoot,int MagID)
        {
            //广告接口
            this.InterfaceADUrl = InterfaceUrlRoot + "/DataService/interface/ad/getadlist.jsp?platform=5&type=0&vmagid=" + MagID;
        }

        //读取广告

        public void loadData(bool LocalFirst)
        {
            try
            { 
                StringLoader objLoader = new StringLoader();
                objLoader.OnCompleteEvent += new CompleteEventHander(objLoader_OnCompleteEvent);
                // LocalFirst is passed through unchanged; the parsed result arrives later through
                // objLoader_OnCompleteEvent. This catch only sees exceptions thrown while starting
                // the load.
                objLoader.Load(this.InterfaceADUrl, LocalFirst, 3, "Temp", null);
            }
            catch
            {
                this.CallOnComplete(false);
            }
        }



        public void objLoader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            try
            {
                if (e.Success)
                {
                    XDocument xd = XDocument.Parse(e.StrContent);
                    // Expects the wml, card and adlist nesting; a missing level gives a null
                    // reference, which the catch below reports as failure.
                    XElement xeData = xd.Element("wml").Element("card").Element("adlist");
                    Bind_AD(xeData);
                    Bind_ADitem(xeData);
                }
                this.CallOnComplete(e.Success);
            }
            catch
            {
                this.CallOnComplete(false);
            }
        }

        private void Bind_AD(XElement XeData)
        {
            // Cleared first, so each successful load replaces earlier ads instead of appending to
            // them.
            ad.Clear();
            foreach (XNode xn in XeData.Nodes())
            {
                // Every child of adlist is cast to an element; any other node kind, or a missing
                // field, throws out to the caller's catch.
                XElement item = (XElement)xn;
                AD ads = new AD();
                ads.ADid = Convert.ToInt32(item.Element("id").Value);
                ads.Position = item.Element("position").Value;
                ads.PageNumber = Convert.ToInt32(item.Element("pagenumber").Value);
                ads.Pic1Url = item.Element("pic1").Value;
                ads.Content = item.Element("content").Value;
                // Every field is parsed before this filter, so a malformed ad throws even when its
                // position would be dropped.
                if (ads.Position == "5" || ads.Position == "6" || ads.Position == "3")
                {
                    ad.Add(ads);
                }
            }
        }

        private void Bind_ADitem(XElement XeData)
        {
            aditem.Clear();
            foreach (XNode xn in XeData.Nodes())
            {
                XElement item = (XElement)xn;
                XElement items = item.Element("items");
                foreach (XNode xa in items.Nodes())
                {
                    XElement itema = (XElement)xa;
                    ADItem adsitem = new ADItem();
                    // The ID comes from the parent ad element and links each item to its ad. Items
                    // of ads that Bind_AD filtered out are still added.
                    adsitem.ADid = Convert.ToInt32(item.Element("id").Value);
                    adsitem.Itemid = itema.Element("itemid").Value;
                    adsitem.ItemType = itema.Element("itemtype").Value;
                    adsitem.ItemContent = itema.Element("itemcontent").Value;
                    adsitem.ItemIconUrl = itema.Element("itemicon").Value;
                    adsitem.ItemWidth = itema.Element("itemwidth").Value;
                    adsitem.ItemHeight = itema.Element("itemheight").Value;
                    adsitem.ItemX = itema.Element("itemx").Value;
                    adsitem.ItemY = itema.Element("itemy").Value;
                    aditem.Add(adsitem);
                }
            }
        }

    }
}
