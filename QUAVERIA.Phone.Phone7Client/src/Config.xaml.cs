/*
 * Shows the reader's color and font-size choices as two groups of radio buttons and writes each
 * choice straight back to the shared theme settings. On load, each group is bound by matching a
 * button's Tag against the current theme value; checking a button later copies its Tag into the
 * theme. Two buttons wipe stored data: one clears application settings and the whole isolated
 * store, the other empties the Temp directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using QUAVERIA.Phone.BLLib;
using QUAVERIA.Phone.BLLib.Data;
using QUAVERIA.Phone.BLLib.DataModel;

namespace QUAVERIA.Phone.Phone7Client
{
    public partial class ConfigPage : PhoneApplicationPage
    {
        public ConfigPage()
        {
            InitializeComponent();
        }
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            BindReaderColor();
            BindFontSize();
        }
        private void BindReaderColor()
        {
            string configColorTag = QUAVERIA.Phone.BLLib.Config.Theme.ReaderBackgroundColor + "," +
                             QUAVERIA.Phone.BLLib.Config.Theme.ReaderTextColor;

            // Buttons are looked up by name, rbtnColor1 to rbtnColor6; a missing one is skipped,
            // and if no Tag equals the combined value, none ends up checked.
            for (int i = 1; i <= 6; i++)
            {
                RadioButton rbtn = this.FindName("rbtnColor" + i) as RadioButton;
                if (rbtn != null)
                {
                    rbtn.IsChecked = rbtn.Tag.ToString() == configColorTag;
                }
            }
        }
        private void BindFontSize()
        {
            string configFontSizeTag = QUAVERIA.Phone.BLLib.Config.Theme.ReaderTextSize;

            for (int i = 1; i <= 6; i++)
            {
                RadioButton rbtn = this.FindName("rbtnFontSize" + i) as RadioButton;
                if (rbtn != null)
                {
                    rbtn.IsChecked = rbtn.Tag.ToString() == configFontSizeTag;
                }
            }
        }
        private void rbtnColor_Checked(object sender, RoutedEventArgs e)
        {
            // Each Tag holds the background and text colors joined by a comma, the same form
            // BindReaderColor compares against, so element 0 is the background and element 1 is
            // the text color.
            string[] selectedTag = (sender as RadioButton).Tag.ToString().Split(',');

            QUAVERIA.Phone.BLLib.Config.Theme.ReaderBackgroundColor = selectedTag[0];
            QUAVERIA.Phone.BLLib.Config.Theme.ReaderTextColor = selectedTag[1];
        }
        private void rbtnFontSize_Checked(object sender, RoutedEventArgs e)
        {
            string selectedTag = (sender as RadioButton).Tag.ToString();

            QUAVERIA.Phone.BLLib.Config.Theme.ReaderTextSize = selectedTag;
        }
        private void reset_Click(object sender, EventArgs e)
        {

            // Clears every application setting, then removes the app's entire isolated store,
            // which takes stored files as well as settings.
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            settings.Clear();
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
            isf.Remove();
            MessageBox.Show("初始化完成");
        }

        private void btnclean_Click(object sender, EventArgs e)
        {

            Assist.IO.Directory.ClearDirFiles("Temp");
           
            MessageBox.Show("清空完成");
        }

       
    }
}
