/*
 * Bindable channel entry: each property setter stores the value and then raises PropertyChanged
 * with that property's name, so bound views refresh.
 */
using System.ComponentModel;

namespace QUAVERIA.Phone.BLLib.DataModel
{
    public class NodeModel : INotifyPropertyChanged
    {
        public NodeModel()
        { 
        
        }

        private int _NodeID;
        public int NodeID
        {
            get { return _NodeID; }
            set
            {
                _NodeID = value;
                // The event is raised on every set, even when the new value equals the old one.
                SetPropertyChanged("NodeID");
            }
        }

        private int _BrandID;
        public int BrandID
        {
            get { return _BrandID; }
            set
            {
                _BrandID = value;
                SetPropertyChanged("BrandID");
            }
        }

        //刊名
        private string _NodeName;
        public string NodeName
        {
            get { return _NodeName; }
            set
            {
                _NodeName = value;
                SetPropertyChanged("NodeName");
            }
        }

        //摘要
        private string _Summary;
        /// <summary>
        /// getIndex fills this with up to three brand captions followed by "…", or leaves it empty.
        /// </summary>
        public string Summary
        {
            get { return _Summary; }
            set
            {
                _Summary = value;
                SetPropertyChanged("Summary");
            }
        }

        #region Common

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When no handler is attached, nothing is raised, so values can be set before any view
        /// binds.
        /// </summary>
        public void SetPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}
