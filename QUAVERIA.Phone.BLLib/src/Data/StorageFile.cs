/*
 * Empties the Temp directory, then clears the files of each folder under Mag whose name is not the
 * first field of any download log entry.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Assist.IO;

namespace QUAVERIA.Phone.BLLib.Data
{
    public class StorageFile
    {
        public void CleanBufferFile()
        {
            Assist.IO.Directory.ClearDirFiles("/Temp");
            //读取已下载期刊
            string[] magids = Assist.IO.Directory.GetDirName("/Mag");
            MagDownloadList mdl = new MagDownloadList();
            List<string[]> list = mdl.GetLogList();
            list.TrimExcess();
            bool isDownloaded;
            foreach (string magid in magids)
            {
                isDownloaded = false;
                foreach (string[] s in list)
                {
                    // For example, with folders 12 and 15 and a log holding only an entry for 12,
                    // only /Mag/15 is cleared.
                    if (s[0] == magid)
                    {
                        isDownloaded = true;
                        break;
                    }
                }
                if (!isDownloaded)
                {
                    Assist.IO.Directory.ClearDirFiles("/Mag/" + magid);
                }
            }
        }

    }
}
