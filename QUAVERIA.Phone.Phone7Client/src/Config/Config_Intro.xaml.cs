/*
 * Settings page for the magazine reader. On load it checks the radio buttons whose Tag matches the
 * stored theme colours and text size, and it shows the stored reading-history count. Each radio
 * button's Checked handler writes its Tag back into BLLib.Config.Theme. App bar items wipe all
 * isolated storage after a confirmation, flag the buffer cache to be cleaned on a later run, or
 * open the Marketplace review page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;

namespace QUAVERIA.Phone.Phone7Client
{
    public partial class Config_Intro : PhoneApplicationPage
    {

        public Config_Intro()
        {
            InitializeComponent();

            // End is called at construction, while reset_Click brackets the storage wipe with a
            // Begin/End pair of its own.
            Ctrl_ProcessWait.End();

        }


        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            BindReaderColor();
            BindFontSize();

            // The count is stored as a double with a default of 50, and the int cast truncates it,
            // so a saved 37.8 reads as 37.
            txbReadLogReadme.Text = string.Format("当前杂志阅读历史数显示{0}本",(int)Assist.IO.AppSettings.Get<double>(Assist.IO.AppSettings.Key_MagReadLogListCount, 50));
        }


        #region --阅读主题

        //绑定值
        private void BindReaderColor()
        {
            // Colour button Tags use the same "background,text" form, so background A and text B
            // give the key "A,B". Setting IsChecked to true raises rbtnColor_Checked, which writes
            // the same pair back.
            string sKey = string.Format("{0},{1}", BLLib.Config.Theme.ReaderBackgroundColor, BLLib.Config.Theme.ReaderTextColor);
            for (int i = 1; i <= 6; i++)
            {
                // Buttons are looked up by name as rbtnColor1 to rbtnColor6. A missing one is null
                // and is skipped, but a button that exists must have a non-null Tag.
                RadioButton rbtn = (RadioButton)FindName("rbtnColor" + i.ToString());
                if(rbtn!=null)
                    rbtn.IsChecked = rbtn.Tag.ToString() == sKey;
            }
        }

        private void BindFontSize()
        {
            string sKey = BLLib.Config.Theme.ReaderTextSize;
            for (int i = 1; i <= 6; i++)
            {
                RadioButton rbtn = (RadioButton)FindName("rbtnFontSize" + i.ToString());
                if (rbtn != null)
                    rbtn.IsChecked = rbtn.Tag.ToString() == sKey;
            }
        }

        //阅读背景设置
        private void rbtnColor_Checked(object sender, RoutedEventArgs e)
        {
            // The Tag must contain a comma; selectedTag[1] is the text colour.
            string[] selectedTag = (sender as RadioButton).Tag.ToString().Split(',');
            BLLib.Config.Theme.ReaderBackgroundColor = selectedTag[0];
            BLLib.Config.Theme.ReaderTextColor = selectedTag[1];
        }

        //字体大小设置
        private void rbtnFontSize_Checked(object sender, RoutedEventArgs e)
        {
            BLLib.Config.Theme.ReaderTextSize = (sender as RadioButton).Tag.ToString();
        }


        #endregion

        private void reset_Click(object sender, EventArgs e)
        {

            Microsoft.Phone.Shell.ApplicationBarMenuItem btn=sender as Microsoft.Phone.Shell.ApplicationBarMenuItem;
            if(!btn.IsEnabled)
                return;
            btn.IsEnabled = false;
                

            try
            {
                if (MessageBox.Show("初始化将删除所有的收藏、下载等信息，初始化完成后，客户端将自动退出", "确认初始化吗?", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    Ctrl_ProcessWait.Begin();
                    PivotConfig.IsEnabled = false;

                    ApplicationBar.IsVisible = false;

                    // Both the settings dictionary and the whole isolated store are removed, which
                    // deletes every saved setting and file.
                    IsolatedStorageSettings.ApplicationSettings.Clear();
                    IsolatedStorageFile.GetUserStoreForApplication().Remove();

                    Ctrl_ProcessWait.End();
                    MessageBox.Show("初始化完成");
                    // After the wipe the handler leaves by throwing, and the button stays
                    // disabled. On Cancel, control falls through and the button is re-enabled.
                    throw new Exception("Init Exit");
                    
                }
                btn.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Any failure, including the exit exception thrown above, is rethrown as a new
                // Exception with a prefixed message, so nothing is handled here.
                throw new Exception("Init Exception:" + ex.Message);
            }
        }

        private void btnclean_Click(object sender, EventArgs e)
        {
            Microsoft.Phone.Shell.ApplicationBarIconButton btn = sender as Microsoft.Phone.Shell.ApplicationBarIconButton;
            btn.IsEnabled = false;
            // This only sets and saves a flag. The message tells the user that clearing happens on
            // a later run once the network is available.
            Assist.IO.AppSettings.Set <bool>(Assist.IO.AppSettings.Key_CleanBufferFile, true);
            Assist.IO.AppSettings.Save();
            MessageBox.Show("为方便用户离线阅读杂志，清空缓存操作将在下次运行客户并接入网络时执行");
            btn.IsEnabled = true;
            
        }

        private void txbRatings_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Phone.Tasks.MarketplaceReviewTask reviewTask =new Microsoft.Phone.Tasks.MarketplaceReviewTask();
            reviewTask.Show();
        }


        

    }
}
