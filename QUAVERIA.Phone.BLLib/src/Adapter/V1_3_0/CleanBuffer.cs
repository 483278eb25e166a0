/*
 * Clears the files of the /Temp and /Mag directories; any exception is swallowed, so a failure on
 * /Temp also skips /Mag.
 */
using System.Net.NetworkInformation;
using System.Windows;
using Assist.Data;
using Assist.IO;
using Assist.Net;
using QUAVERIA.Phone.BLLib.DataModel;

namespace QUAVERIA.Phone.BLLib.Adapter.V1_3_0
{
    public class CleanBuffer
    {
        public void Clean()
        {
            try
            {
                //清除临时文件
                Directory.ClearDirFiles("/Temp");
                Directory.ClearDirFiles("/Mag");
            }
            catch { }
        }
    }
}
