/*
 * Bindable brand item filled by GetBrandlist; each setter stores its value and raises
 * PropertyChanged through SetPropertyChanged.
 */
using System.ComponentModel;

namespace QUAVERIA.Phone.BLLib.DataModel
{
    public class BrandModel : INotifyPropertyChanged
    {
        int _BrandID;
        string _BrandName;
        string _MagCount;
        string _Date;

        /// <summary>
        /// BrandID is the parsed brandid attribute.
        /// </summary>
        public int BrandID
        {
            get { return _BrandID; }
            set
            {
                _BrandID = value;
                SetPropertyChanged("BrandID");
            }
        }

        public string BrandName
        {
            get { return _BrandName; }
            set
            {
                _BrandName = value;
                SetPropertyChanged("BrandName");
            }
        }

        /// <summary>
        /// MagCount and Date hold labelled text ready to show, such as "杂志数:8本", not numbers or
        /// dates, because GetBrandlist builds them that way.
        /// </summary>
        public string MagCount
        {
            get { return _MagCount; }
            set
            {
                _MagCount = value;
                SetPropertyChanged("MagCount");
            }
        }

        public string Date
        {
            get { return _Date; }
            set
            {
                _Date = value;
                SetPropertyChanged("Date");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The method is public, so callers can raise a notification for any name; nothing happens
        /// while no handler is attached.
        /// </summary>
        public void SetPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
    }
}
