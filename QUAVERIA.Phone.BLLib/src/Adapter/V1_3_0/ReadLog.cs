/*
 * Rewrites the stored recent-reading log, held as text under Key_MagReadLog, as a list of string
 * arrays under the same key. GetLogDic splits the stored string into rows of "ID¦record". Convert
 * turns each record into a Magazine, queues the cover URLs on one ImagesLoader started with
 * "/Res/ReadLog", then saves with AppSettings.Set and Save. Because every step sits inside one
 * empty catch, any failure leaves the old text in place and saves nothing.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Resources;
using Assist.Net;
using Assist.IO;

namespace QUAVERIA.Phone.BLLib.Adapter.V1_3_0
{
    public class ReadLog
    {
        public ReadLog()
        {
        }

        public void Convert()
        {
            try
            {
                List<string[]> LogList = new List<string[]>();
                Dictionary<int, string> LogDic = GetLogDic(100); //转换最近阅读记录

                ImagesLoader ld = new ImagesLoader();
                foreach (KeyValuePair<int, string> pair in LogDic)
                {
                    // A record needs four '§' parts, for name, ISSN, read date and cover URL. A
                    // shorter one throws here and stops every record after it too.
                    DataModel.Magazine m = new DataModel.Magazine()
                    {
                        MagID = pair.Key,
                        MagName = pair.Value.Split('§')[0],
                        ISSN = pair.Value.Split('§')[1],
                        ReadDate = pair.Value.Split('§')[2],
                        MagCoverUrl = pair.Value.Split('§')[3],
                    };
                    ld.AddUrlTask(m.MagCoverUrl,"Index");

                    string[] arrLog = new string[] { m.MagID.ToString(), m.MagName, m.ISSN, m.ReadDate, m.MagCoverUrl };
                    LogList.Add(arrLog);
                }
                ld.BeginLoad("/Res/ReadLog");
                //执行数据转换保存
                LogList.TrimExcess();
                AppSettings.Set<List<string[]>>(AppSettings.Key_MagReadLog, LogList);
                AppSettings.Save();
            }
            catch { }
        }

        private Dictionary<int, string> GetLogDic(int RowCount)
        {
            int RowNumber = 0;
            Dictionary<int, string> IDLog = new Dictionary<int, string>();
            String strLog = AppSettings.Get(AppSettings.Key_MagReadLog, string.Empty);
            string[] log = strLog.Split('\n');
            foreach (string row in log)
            {
                string[] rv = row.Split('¦');
                if (rv.Length == 2)
                {
                    // A duplicate ID makes Add throw, and a non-numeric one makes Parse throw;
                    // either one ends the whole conversion.
                    IDLog.Add(int.Parse(rv[0]), rv[1]);
                }
                RowNumber = RowNumber + 1;
                // Blank and malformed rows still count toward RowCount, so only the first RowCount
                // rows are looked at.
                if (RowNumber >= RowCount)
                {
                    break;
                }
            }
            return IDLog;
        }
    }
}
