/*
 * A bindable model of one ad item. Every setter stores the value and then raises PropertyChanged
 * with the property's name, even when the value is unchanged. ADid links the item to its parent
 * ad. GetAD fills these properties from the feed's text, and the size and position values stay
 * strings, defaulting to "0".
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Media.Imaging ;

namespace QUAVERIA.Phone.BLLib.DataModel
{
    public class ADItem : INotifyPropertyChanged
    {
        //属性变更
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so callers can raise the event for any name; it does nothing when no handler is
        /// attached.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private int _ADid;
        public int ADid
        {
            get
            {
                return _ADid;
            }
            set
            {
                _ADid = value;

                // Each name string must match its property name exactly, or bound views will not
                // refresh.
                NotifyPropertyChanged("ADid");
            }
        }

        private string _Itemid;
        public string Itemid
        {
            get
            {
                return _Itemid;
            }
            set
            {
                _Itemid = value;

                NotifyPropertyChanged("Itemid");
            }
        }

        private string _ItemType;
        public string ItemType
        {
            get
            {
                return _ItemType;
            }
            set
            {
                _ItemType = value;

                NotifyPropertyChanged("ItemType");
            }
        }

        private string _ItemContent;
        public string ItemContent
        {
            get
            {
                return _ItemContent;
            }
            set
            {
                _ItemContent = value;

                NotifyPropertyChanged("ItemContent");
            }
        }

        /// <summary>
        /// GetAD sets ItemIconUrl but not this property, so after a load it stays null until
        /// something assigns it.
        /// </summary>
        private BitmapImage _ItemIcon;
        public BitmapImage ItemIcon
        {
            get
            {
                return _ItemIcon;
            }
            set
            {
                _ItemIcon = value;

                NotifyPropertyChanged("ItemIcon");
            }
        }


        private string _ItemIconUrl;
        public string ItemIconUrl
        {
            get
            {
                return _ItemIconUrl;
            }
            set
            {
                _ItemIconUrl = value;

                NotifyPropertyChanged("ItemIconUrl");
            }
        }

        /// <summary>
        /// The default "0" holds only for instances whose setter is never called; GetAD always
        /// overwrites it with the feed's text.
        /// </summary>
        private string _ItemWidth="0";
        public string ItemWidth
        {
            get { return _ItemWidth; }
            set
            {
                _ItemWidth = value;

                NotifyPropertyChanged("ItemWidth");
            }
        }

        private string _ItemHeight="0";
        public string ItemHeight
        {
            get { return _ItemHeight; }
            set
            {
                _ItemHeight = value;

                NotifyPropertyChanged("ItemHeight");
            }
        }

        /// <summary>
        /// Stored as text, so any layout use must parse it; non-numeric feed values are kept as
        /// given.
        /// </summary>
        private string _ItemX="0";
        public string ItemX
        {
            get { return _ItemX; }
            set
            {
                _ItemX = value;

                NotifyPropertyChanged("ItemX");
            }
        }

        private string _ItemY = "0";
        public string ItemY
        {
            get { return _ItemY; }
            set
            {
                _ItemY = value;

                NotifyPropertyChanged("ItemY");
            }
        }
 
    }
}
