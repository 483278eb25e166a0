/*
 * Holds one article's data for binding: ID, name, magazine ID, date text, page index, picture
 * name, picture URLs, loaded image and content. Each property with a backing field raises
 * PropertyChanged with its own name on every set, even when the value does not change, so bound
 * views refresh after any assignment.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace QUAVERIA.Phone.BLLib.DataModel
{
    public class ArticleModel : INotifyPropertyChanged
    {
        private Guid _ArticleID;
        private string _ArticleName;
        private int _MagID;
        private string _SubDate;
        private int _PageIndex;
        private string _ArticlePicName;
        private BitmapImage _ImgSource;
        private string _ArticleContent;

        /// <summary>
        /// Each setter stores the value and then notifies. ArticlePicURL and ArticlePicFullURL
        /// below are plain auto-properties, so views bound to them are not told of later changes.
        /// </summary>
        public Guid ArticleID { get { return _ArticleID; }   set { _ArticleID = value;  NotifyPropertyChanged("ArticleID"); } }
        public string ArticleName { get { return _ArticleName; } set { _ArticleName = value; NotifyPropertyChanged("ArticleName"); } }
        public int MagID { get { return _MagID; } set { _MagID = value; NotifyPropertyChanged("MagID"); } }
        public string SubDate { get { return _SubDate; } set { _SubDate = value; NotifyPropertyChanged("SubDate"); } }
        public int PageIndex { get { return _PageIndex; } set { _PageIndex = value; ; NotifyPropertyChanged("PageIndex"); } }
        public string ArticlePicName { get { return _ArticlePicName; } set { _ArticlePicName = value; NotifyPropertyChanged("ArticlePicName"); } }

        /// <summary>
        /// 图片绝对地址http://....
        /// </summary>
        public string ArticlePicURL { get; set; }
        /// <summary>
        /// 图片相对于xml存在的服务器地址/...
        /// </summary>
        public string ArticlePicFullURL { get; set; }
        /// <summary>
        /// 图片
        /// </summary>
        public BitmapImage ImgSource { get { return _ImgSource; } set { _ImgSource = value; NotifyPropertyChanged("ImgSource"); } }
        /// <summary>
        /// 内容
        /// </summary>
        public string ArticleContent { get { return _ArticleContent; } set { _ArticleContent = value; NotifyPropertyChanged("ArticleContent"); } }

        #region 数据绑定
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so code outside the setters can raise a change for any property name; nothing
        /// happens when no handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
