/*
 * Bindable magazine record used by the adapters, which fill its ID, name, ISSN, read date and
 * cover URL from stored text. Each setter stores the field and then raises PropertyChanged through
 * NotifyPropertyChanged with the property's name, whether or not the value changed. The fields
 * have no links between them, so setting one never updates another.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace QUAVERIA.Phone.BLLib.DataModel
{
    public class Magazine : INotifyPropertyChanged
    {
        int _MagID;
        string _MagName;
        string _ISSN;
        BitmapImage _MagCover;
        string _ReadDate;
        string _MagCoverUrl;
        string _ChannleName;
        string _OnlineDate;
        string _Size;
        string _Level;
        string _PV;
        /// <summary>
        /// Summary and ArticleID start as empty strings and the other strings as null, so only
        /// these two can be read for Length without a null check.
        /// </summary>
        string _Summary = string.Empty;
        string _ArticleID = string.Empty;

        /// <summary>
        /// In the adapters, MagID comes from int.Parse of the stored ID.
        /// </summary>
        public int MagID
        {
            get { return _MagID; }
            set
            {
                _MagID = value;
                this.NotifyPropertyChanged("MagID");
            }
        }
        public string MagName
        {
            get { return _MagName; }
            set
            {
                _MagName = value;
                this.NotifyPropertyChanged("MagName");
            }
        }
        public string ISSN
        {
            get { return _ISSN; }
            set
            {
                _ISSN = value;
                this.NotifyPropertyChanged("ISSN");
            }
        }
        /// <summary>
        /// MagCover holds the image and MagCoverUrl its address; nothing here loads one from the
        /// other.
        /// </summary>
        public BitmapImage MagCover
        {
            get { return _MagCover; }
            set
            {
                _MagCover = value;
                this.NotifyPropertyChanged("MagCover");
            }
        }
        /// <summary>
        /// ReadDate is kept as the stored text and is not parsed into a date.
        /// </summary>
        public string ReadDate
        {
            get { return _ReadDate; }
            set
            {
                _ReadDate = value;
                this.NotifyPropertyChanged("ReadDate");
            }
        }
        public string MagCoverUrl
        {
            get { return _MagCoverUrl; }
            set
            {
                _MagCoverUrl = value;
                this.NotifyPropertyChanged("MagCoverUrl");
            }
        }

        /// <summary>
        /// ChannleName, OnlineDate, Size, Level and PV are plain strings, and no format is checked
        /// here.
        /// </summary>
        public string ChannleName
        {
            get { return _ChannleName; }
            set
            {
                _ChannleName = value;
                this.NotifyPropertyChanged("ChannleName");
            }
        }
        public string OnlineDate
        {
            get { return _OnlineDate; }
            set
            {
                _OnlineDate = value;
                this.NotifyPropertyChanged("OnlineDate");
            }
        }
        public string Size
        {
            get { return _Size; }
            set
            {
                _Size = value;
                this.NotifyPropertyChanged("Size");
            }
        }
        public string Level
        {
            get { return _Level; }
            set
            {
                _Level = value;
                this.NotifyPropertyChanged("Level");
            }
        }
        public string PV
        {
            get { return _PV; }
            set
            {
                _PV = value;
                this.NotifyPropertyChanged("PV");
            }
        }
        public string Summary
        {
            get { return _Summary; }
            set
            {
                _Summary = value;
                this.NotifyPropertyChanged("Summary");
            }
        }
        public string ArticleID
        {
            get { return _ArticleID; }
            set
            {
                _ArticleID = value;
                this.NotifyPropertyChanged("ArticleID");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The method is public, so a caller can raise a notification for any name; with no handler
        /// attached it does nothing.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
