/*
 * Bindable model of one virtual magazine: its ID, name and summary, plus observable collections of
 * index entries and articles. The public PropertyChanged event forwards add and remove to a
 * private event, and SetPropertyChanged raises that event after each setter stores its value.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace QUAVERIA.Phone.BLLib.DataModel
{
    /// <summary>
    /// 虚拟杂志数据类型(一本杂志一个)
    /// </summary>
    public class VMagazineModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Handlers live only in this private field, and the public event is just an accessor over
        /// it, so only code in this class can raise it.
        /// </summary>
        private event PropertyChangedEventHandler PropertyChangedEvent;
        public event PropertyChangedEventHandler PropertyChanged
        { 
            add
            {
                this.PropertyChangedEvent += value;
            }
            remove
            {
                this.PropertyChangedEvent -= value;
            }

        }
        private void SetPropertyChanged(string Property)
        {
            if (this.PropertyChangedEvent != null)
            {
                this.PropertyChangedEvent(this, new PropertyChangedEventArgs(Property));
            }
        }

        /// <summary>
        /// 杂志ID
        /// </summary>
        private int _MagID;

        /// <summary>
        /// Each setter raises the event even when the value is unchanged.
        /// </summary>
        public int MagID
        {
            get { return _MagID; }
            set 
            {
                _MagID = value;
                this.SetPropertyChanged("MagID");
            }
        }
        /// <summary>
        /// 杂志标题
        /// </summary>
        private string _MagName;

        public string MagName
        {
            get { return _MagName; }
            set 
            {
                _MagName = value;
                this.SetPropertyChanged("MagName");
            }
        }
       
        /// <summary>
        /// 杂志简介
        /// </summary>
        private string _Summary;

        public string Summary
        {
            get { return _Summary; }
            set 
            {
                _Summary = value;
                this.SetPropertyChanged("Summary");
            }
        }


        /// <summary>
        /// 目录对象集合(对应于杂志的目录集合)
        /// </summary>
        private ObservableCollection<IndexModel> _Indexs;

        /// <summary>
        /// Replacing the collection raises PropertyChanged. Adding or removing items is reported by
        /// the collection's own CollectionChanged event instead.
        /// </summary>
        public ObservableCollection<IndexModel> Indexs
        {
            get { return _Indexs; }
            set 
            {
                _Indexs = value;
                this.SetPropertyChanged("Indexs");
            }
        }
        /// <summary>
        /// 文章集合(对应于杂志的文章集合)
        /// </summary>
        private ObservableCollection<ArticleModel> _Articles;

        /// <summary>
        /// Articles works the same way as Indexs.
        /// </summary>
        public ObservableCollection<ArticleModel> Articles
        {
            get { return _Articles; }
            set
            {
                _Articles = value;
                this.SetPropertyChanged("Articles");
            }
        }


           /// <summary>
        /// 实例化
        /// </summary>
        public VMagazineModel()
        {
            // Both collections start empty, so Indexs and Articles are non-null after
            // construction. The setters run before any handler can attach, so no notification goes
            // out.
            this.Indexs = new ObservableCollection<IndexModel>();
            this.Articles = new ObservableCollection<ArticleModel>();
        }

    }
}
