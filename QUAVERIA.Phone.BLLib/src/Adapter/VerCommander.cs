/*
 * Brings stored data up to the running version. The last recorded version is read from settings,
 * and "1.3.0" is used when none is stored. Run is then called repeatedly, each call applying one
 * migration step and returning the version reached, until that equals the current version, which
 * is then saved. If any step throws, the user is offered a reset that clears settings and isolated
 * storage and then throws to end the app.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assist;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Resources;

using QUAVERIA.Phone.BLLib.Adapter.V1_3_0;

namespace QUAVERIA.Phone.BLLib.Adapter
{
    /// <summary>
    /// 执行版本恢复数据操作.
    /// </summary>
    public class VerCommander
    {
        private const string Key_AppVersion = "Key_AppVersion";

        /// <summary>
        /// 执行适配
        /// </summary>
        public void CheckVer(string CurrentVer)
        {
            string LastVer=Assist.IO.AppSettings.Get<string>(Key_AppVersion, "1.3.0");

            if (LastVer !=CurrentVer)
            {
                try
                {
                    do
                    {
                        // Example with stored "1.3.0" and current "1.6.0": the first call migrates
                        // and returns "1.5.0", the second falls to default and returns "1.6.0",
                        // and the loop ends.
                        LastVer = Run(CurrentVer, LastVer);
                    }
                    while (LastVer != CurrentVer);
                }
                catch
                {
                    if (MessageBox.Show("版本异常，应用自动初始化，初始化后应用会自动退出。", "确认初始化吗?", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        IsolatedStorageSettings.ApplicationSettings.Clear();

                        IsolatedStorageFile.GetUserStoreForApplication().Remove();

                        MessageBox.Show("初始化完成");
                        throw new Exception("Init Exit");
                    }
                }



                // Reached after success and also when the user picks Cancel, so the current
                // version is recorded in both cases.
                Assist.IO.AppSettings.Set(Key_AppVersion, CurrentVer);
            }
        }

        /// <summary>
        /// 执行动作
        /// </summary>
        /// <param name="CurrentVer"></param>
        /// <param name="LastVer"></param>
        private string Run(string CurrentVer, string LastVer)
        {
            string finishVer = string.Empty;

            switch (LastVer)
            {
                // The three adapters run in this order and the step ends at "1.5.0"; any other
                // stored version jumps straight to the current one.
                case "1.3.0":
                    MagCollect magCollect = new MagCollect();
                    magCollect.Convert();
                    ReadLog readLog = new ReadLog();
                    readLog.Convert();
                    CleanBuffer cleanBuffer = new CleanBuffer();
                    cleanBuffer.Clean();
                    finishVer = "1.5.0";
                    break;  
                default:
                    finishVer = CurrentVer;
                    break;
            }
            return finishVer;
        }

    }
}
