/*
 * Counts the seconds spent on each article and posts the totals for a magazine to the user-record
 * interface. A one-second DispatcherTimer keeps raising ReadSecTime. LogStart resets it for a new
 * article, and LogEnd adds it to that article's total in ArticleReadingTimeDic, which is restored
 * from RuntimeStatus and saved back with SaveStatus. UploadReadingReportInfo closes the open
 * article, posts all totals and then drops them.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Threading;
using Assist;
using Assist.IO;
using Assist.Net;

namespace QUAVERIA.Phone.BLLib.Data
{
    public class ReadingReport
    {
        string _InterfaceUrl;
        string _UrlParameter;
        string _ArticleID = string.Empty;

        Dictionary<string, int> ArticleReadingTimeDic;
        /// <summary>
        /// It starts at 1, and the timer is not restarted by LogStart, so a view of 3.5 seconds
        /// records 4 or 5.
        /// </summary>
        int ReadSecTime = 1;
        DispatcherTimer ReadingTimer = new DispatcherTimer();

        #region 方法

        public ReadingReport(string InterfaceUrlRoot, string UrlParameter)
        {
            _InterfaceUrl = InterfaceUrlRoot + "/DataService/interface/andrd_userrecord.jsp";
            _UrlParameter = UrlParameter;

            ReadingTimer.Interval = new TimeSpan(0, 0, 1);
            ReadingTimer.Tick += new EventHandler(ReadingTimer_Tick);
            ReadingTimer.Start();

            //Restore 文章阅读记录
            ArticleReadingTimeDic = RuntimeStatus.Get<Dictionary<string,int>>(RuntimeStatus.Key_ArticleLog, new Dictionary<string,int>());
        }

        private void ReadingTimer_Tick(object sender, EventArgs e)
        {
            this.ReadSecTime++;
        }

        public void LogStart(string ArticleID)
        {
            // Starting a new article closes the open one first, so its time is added before the
            // count resets.
            if (_ArticleID.Length > 0)
            {
                LogEnd();
            }
            this._ArticleID = ArticleID;
            ReadSecTime = 1;
        }

        public void LogEnd()
        {
            // The dictionary is null after an upload and is recreated here, even when no article
            // is open.
            if (this.ArticleReadingTimeDic == null)
            {
                this.ArticleReadingTimeDic = new Dictionary<string, int>();
            }
            if (_ArticleID.Length > 0)
            {
                if (this.ArticleReadingTimeDic.ContainsKey(_ArticleID))
                {
                    int time = this.ArticleReadingTimeDic[_ArticleID];
                    this.ArticleReadingTimeDic[_ArticleID] = time + this.ReadSecTime;
                }
                else
                {
                    this.ArticleReadingTimeDic.Add(_ArticleID, ReadSecTime);
                }
                _ArticleID = string.Empty;
            }
        }

        public void SaveStatus()
        {
            RuntimeStatus.Set<Dictionary<string, int>>(RuntimeStatus.Key_ArticleLog, this.ArticleReadingTimeDic);
        }

        public void UploadReadingReportInfo(int MagID)
        {
            if (NetworkStatus.HasNetwork)
            {
                bool HasData = false;
                LogEnd();

                WebRequestPostData wrpd = new WebRequestPostData(_InterfaceUrl);
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // Substring(1) drops the first character of the parameter string, so that string
                // needs at least one character. Example: totals a1=5 and a2=12 for MagID 7 give
                // "...&vmagid=7&detail=a1,5;a2,12;".
                sb.Append(_UrlParameter.Substring(1) + "&vmagid=" + MagID.ToString() + "&detail=");
                foreach (string key in this.ArticleReadingTimeDic.Keys)
                {
                    if (key.Length > 0)
                    {
                        Debug.TraceFormat("用户行为数据：{0}", key + "," + this.ArticleReadingTimeDic[key].ToString() + ";");
                        sb.Append(key + "," + this.ArticleReadingTimeDic[key].ToString() + ";");
                        if (!HasData)
                        {
                            HasData = true;
                        }
                    }
                }

                // Nothing is posted when no article has a non-empty ID.
                if (HasData)
                {
                    wrpd.Post(sb.ToString());
                }

                // Totals are dropped whether or not a post was made. Without a network the method
                // does nothing and keeps them.
                this.ArticleReadingTimeDic = null;
            }
        }

        #endregion
    }
}
