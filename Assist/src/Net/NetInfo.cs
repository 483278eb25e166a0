/*
 * Tests connectivity by downloading a web page asynchronously and retrying on error. It reports
 * true on the first successful download, or false once the retries are used up.
 */
using System;
using System.Net;
using System.Windows;
using Assist.Event;
using System.Net.NetworkInformation;

namespace Assist.Net
{
    public class NetInfo
    { 
        public event CompleteEvent OnCompleteEvent;//网络检测完成事件
        public delegate void CompleteEvent(bool Status);//网络检测完成事件处理器
        
        /// <summary>
        /// 检查网络
        /// </summary>
        public void CheckNetWork()
        {
            // Resets the retry budget, so each call gets its own attempts.
            CheckTimes = 3;
            Checker();
        }
        int CheckTimes = 3;

        void Checker()
        {
            // Each attempt uses a fresh client with its own completion subscription.
            WebClient wcChecker = new WebClient();
            wcChecker.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wcChecker_DownloadStringCompleted);
            wcChecker.DownloadStringAsync(new  Uri("http://www.bing.com",UriKind.Absolute)); //微软的搜索  
        }

        void wcChecker_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {              
                // The test sees 3, 2 and 1 and retries each time, then sees 0 and reports false:
                // four requests in all.
                if (CheckTimes-- > 0)
                    Checker();
                else
                {
                    if (OnCompleteEvent != null) { OnCompleteEvent(false); }
                }
            }
            else
                if (OnCompleteEvent != null) { OnCompleteEvent(true); }
           
        }
    }
}
