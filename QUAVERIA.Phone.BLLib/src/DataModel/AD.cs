/*
 * Holds one advertisement for data binding: its ID, position, page number, picture and text. Each
 * setter stores the value and then raises PropertyChanged with the property's name, even when the
 * value is unchanged, so bound views read the new value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace QUAVERIA.Phone.BLLib.DataModel
{
    public class AD : INotifyPropertyChanged
    {
        // 定义属性变化事件

        public event PropertyChangedEventHandler PropertyChanged;
        // 这个用来发送属性变化对象的方法（我专门用一个方法来调用这个事件）

        public void NotifyPropertyChanged(string propertyName)
        {
            // The method is public, so callers can raise the event for any name; with no
            // subscriber it does nothing.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// 广告ID
        /// </summary>
        private int _ADid;

        public int ADid
        {
            get { return _ADid; }
            set
            {
                _ADid = value;
                NotifyPropertyChanged("ADid"); // 为什么写在这里？我想如果一个字段发生变化，调用这个字段属性的set，应该就调用属性变化事件。
            }
        }

        /// <summary>
        /// 广告位置
        /// </summary>
        private string _Position;

        /// <summary>
        /// Position is free text; nothing here checks it against PageNumber.
        /// </summary>
        public string Position
        {
            get { return _Position; }
            set
            {
                _Position = value;
                NotifyPropertyChanged("Position");
            }
        }

        /// <summary>
        /// 广告位置的页码
        /// </summary>
        private int _PageNumber;

        public int PageNumber
        {
            get { return _PageNumber; }
            set
            {
                _PageNumber = value;
                NotifyPropertyChanged("PageNumber");
            }
        }

        /// <summary>
        /// 广告图片BitmapImage
        /// </summary>
        private BitmapImage _Pic1;

        /// <summary>
        /// Pic1 and Pic1Url are set separately; setting the URL loads no image here.
        /// </summary>
        public BitmapImage Pic1
        {
            get { return _Pic1; }
            set 
            {
                _Pic1 = value;
                NotifyPropertyChanged("Pic1");
            }
        }

        private string _Pic1Url;
        public string Pic1Url
        {
            get { return _Pic1Url; }
            set
            {
                _Pic1Url = value;
                NotifyPropertyChanged("Pic1Url");
            }
        }

        private string _Content;

        /// <summary>
        /// Content starts as null, as do Position and both picture fields, while ADid and
        /// PageNumber start at 0.
        /// </summary>
        public string Content
        {
            get { return _Content; }
            set
            {
                _Content = value;
                NotifyPropertyChanged("Content");
            }
        }
    }
}
