/*
 * A bindable record holding an integer ID, a URL string and a bitmap image. Each setter stores the
 * value and then raises PropertyChanged with that property's name, so bound views refresh. A
 * change is reported even when the new value equals the old one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace Assist.CodeTemplate
{
    public class DataModule : INotifyPropertyChanged
    {
        private int _ID;
        public int ID
        {
            get { return _ID; }
            set
            {
                _ID = value; NotifyPropertyChanged("ID");
            }
        }

        private string _Url;
        public string Url
        {
            get { return _Url; }
            set
            {
                _Url = value; NotifyPropertyChanged("Url");
            }
        }

        private System.Windows.Media.Imaging.BitmapImage _Image;
        public System.Windows.Media.Imaging.BitmapImage Image
        {
            get { return _Image; }
            set
            {
                _Image = value; NotifyPropertyChanged("Image");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            // With no subscriber attached, the event is simply not raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
