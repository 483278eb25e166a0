/*
 * Fetches the brands of one channel through DataListBase and turns the XML reply into BrandModel
 * items. Load adds the channel as nodeid to the interface URL. BindToList then clears
 * BrandModelList, fills it again and passes it to the completion event.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using QUAVERIA.Phone.BLLib.DataModel;
using Assist.Data;

namespace QUAVERIA.Phone.BLLib.Data
{
    public class GetBrandlist : DataListBase
    {
        public ObservableCollection<BrandModel> BrandModelList { get; set; }

        public GetBrandlist(string InterfaceUrlRoot,string UrlParameter)
            : base(InterfaceUrlRoot,"/DataService/interface/getBrandlist.jsp", UrlParameter,"sid")
        {
            this.BrandModelList = new ObservableCollection<BrandModel>();
        }

        /// <summary>
        /// Loads the brands of one channel.
        /// </summary>
        public void Load(int NodeID)
        {
            base.Load(false, InterfaceUrl + "&nodeid=" + NodeID);
        }

        public override void BindToList(bool IsSuccess,string BindList)
        {
            this.BrandModelList.Clear();

            XDocument xd = XDocument.Parse(BindList);
            XElement xe = xd.Element("wml").Element("card").Element("brandlist");
            // Each child of wml/card/brandlist must be an element with brandid, caption, date and
            // magcount attributes; a missing attribute or a non-element child throws. Example:
            // magcount="8" becomes "杂志数:8本".
            foreach (XElement Node in xe.Nodes())
            {
                BrandModel bm = new BrandModel();
                bm.BrandID = int.Parse(Node.Attribute("brandid").Value);
                bm.BrandName = Node.Attribute("caption").Value;
                bm.Date = "上线日期:" + Node.Attribute("date").Value;
                bm.MagCount = "杂志数:" + Node.Attribute("magcount").Value + "本";

                this.BrandModelList.Add(bm);
            }

            this.Event_OnCompleteEvent(IsSuccess,this.BrandModelList);
        }
    }
}
