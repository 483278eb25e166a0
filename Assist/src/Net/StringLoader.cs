using System;
using System.Net;
using System.Text;
using System.Windows;
using Assist.Event;

namespace Assist.Net
{
    /// <summary>
    /// 文本下载器: LocalFirst时先用缓存; 否则下载(失败重试RetryCount次)并存入缓存; 下载失败时用缓存
    /// </summary>
    public class StringLoader : iCompleteEvent
    {
        public event CompleteEventHander OnCompleteEvent;

        private string Url;
        private string CacheFile;
        private int RetryCount;

        public void Load(string Url, bool LocalFirst, int RetryCount, string CacheDir, string IgnoreParameter = null)
        {
            this.Url = Url;
            this.RetryCount = RetryCount;
            CacheFile = URL.UrlToMD5FileName(CacheDir, Url, IgnoreParameter);
            string cached = LocalFirst ? IO.File.ReadText(CacheFile) : null;
            if (cached != null)
            {
                Debug.TraceFormat("从缓存读取:{0}", Url);
                Deployment.Current.Dispatcher.BeginInvoke(() => Complete(true, cached));
            }
            else
                Download();
        }

        private void Download()
        {
            WebClient wc = new WebClient();
            wc.Encoding = Encoding.UTF8;
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
            wc.DownloadStringAsync(new Uri(Url, UriKind.Absolute));
        }

        void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                IO.File.WriteText(CacheFile, e.Result);
                Complete(true, e.Result);
            }
            else if (RetryCount-- > 0)
                Download();
            else
            {
                string cached = IO.File.ReadText(CacheFile);
                Complete(cached != null, cached);
            }
        }

        private void Complete(bool Success, string Content)
        {
            iCompleteEventArgs args = new iCompleteEventArgs();
            args.Success = Success;
            args.StrContent = Content;
            if (OnCompleteEvent != null)
                OnCompleteEvent(this, args);
        }
    }
}
