/*
 * Plain pair of a page number and an ad ID, without change notification.
 */
namespace QUAVERIA.Phone.BLLib.DataModel
{
    public class PagenumberAndADID
    {
        public int PageNumber
        {
            get;
            set;
        }

        public int ADid
        {
            get;
            set;
        }
    }
}
