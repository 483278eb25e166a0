/*
 * Control holding eight magazine cells, named hotMag1 to hotMag8, which are filled from a list.
 * When a cell is tapped, the control passes that cell's magazine ID on through its own single
 * event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using QUAVERIA.Phone.BLLib.DataModel;
using System.Collections.ObjectModel;

namespace QUAVERIA.Phone.BLLib.Ctrl
{
    public partial class HotMags : UserControl
    {
        public delegate void TouchClickEvent(int MagID);
        public event TouchClickEvent OnTouchClickEvent;
        public HotMags()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Binding runs on the UI dispatcher, so callers may invoke it off the UI thread. Cell i
        /// takes item i-1, and with fewer than eight items the remaining cells keep whatever they
        /// showed before.
        /// </summary>
        public void Bind(ObservableCollection<Magazine> refiningList)
        {

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                for (int i = 1; i <= 8; i++)
                {
                    if (i > refiningList.Count)
                    {
                        break;
                    }
                    HotMag hotMag = this.FindName("hotMag" + i.ToString()) as HotMag;
                    hotMag.Bind(refiningList[i - 1]);
                    // The handler is taken off first, so binding again leaves one handler per cell.
                    hotMag.OnTouchClickEvent -= new HotMag.TouchClickEvent(objHotMag_OnTouchClickEvent);
                    hotMag.OnTouchClickEvent += new HotMag.TouchClickEvent(objHotMag_OnTouchClickEvent);
                }
            });
        }

        /// <summary>
        /// Relays a cell's tap with its magazine ID; with no subscriber the tap is dropped.
        /// </summary>
        void objHotMag_OnTouchClickEvent(int MagID)
        {
            if (OnTouchClickEvent != null)
            {
                OnTouchClickEvent(MagID);
            }
        }

    }
}
