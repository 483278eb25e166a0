/*
 * Lets the user choose how many magazines the reading history shows. The slider starts at the
 * stored value (default 50), its label tracks the slider as it moves, and the value is saved only
 * when the Back key is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.Phone.Controls;

namespace QUAVERIA.Phone.Phone7Client
{
    public partial class SetReadLogCount : PhoneApplicationPage
    {
        public SetReadLogCount()
        {
            InitializeComponent();
           
            txtblockLogCount.Text = string.Format("设置当前杂志阅读历史数显示为{0}本", (int)Assist.IO.AppSettings.Get<double>(Assist.IO.AppSettings.Key_MagReadLogListCount, 50));
        }

        private void sliderLogCount_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while InitializeComponent is still loading the XAML, before
            // txtblockLogCount has been assigned.
            if (txtblockLogCount != null)
            {
                txtblockLogCount.Text = string.Format("设置当前杂志阅读历史数显示为{0}本",((int)e.NewValue).ToString());
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            txtblockLogCount.Text = string.Format("设置当前杂志阅读历史数显示为{0}本", (int)Assist.IO.AppSettings.Get<double>(Assist.IO.AppSettings.Key_MagReadLogListCount, 50));
            sliderLogCount.Value = Assist.IO.AppSettings.Get<double>(Assist.IO.AppSettings.Key_MagReadLogListCount, 50);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // The raw slider double is stored. Readers truncate it, so 23.6 is shown as 23.
            Assist.IO.AppSettings.Set<double>(Assist.IO.AppSettings.Key_MagReadLogListCount, sliderLogCount.Value);
            Assist.IO.AppSettings.Save();
            base.OnBackKeyPress(e);
        }
    }
}
