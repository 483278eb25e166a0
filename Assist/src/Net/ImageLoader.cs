using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;
using Assist.Event;

namespace Assist.Net
{
    /// <summary>
    /// 图片下载器: 有缓存时用缓存, 否则下载(失败重试RetryCount次)并存入缓存; ObjContent为BitmapImage
    /// </summary>
    public class ImageLoader : iCompleteEvent
    {
        public event CompleteEventHander OnCompleteEvent;

        private string Url;
        private string CacheFile;
        private int Index;
        private int RetryCount;

        public void Load(string Url, int Index, int RetryCount, string CacheDir)
        {
            this.Url = Url;
            this.Index = Index;
            this.RetryCount = RetryCount;
            CacheFile = URL.UrlToMD5FileName(CacheDir, Url ?? string.Empty);
            byte[] cached = IO.File.ReadBytes(CacheFile);
            if (cached != null)
                Deployment.Current.Dispatcher.BeginInvoke(() => Complete(cached));
            else
                Download();
        }

        private void Download()
        {
            Uri uri;
            if (!Uri.TryCreate(Url, UriKind.Absolute, out uri))
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => Complete(null));
                return;
            }
            WebClient wc = new WebClient();
            wc.DownloadDataCompleted += new DownloadDataCompletedEventHandler(wc_DownloadDataCompleted);
            wc.DownloadDataAsync(uri);
        }

        void wc_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                IO.File.WriteBytes(CacheFile, e.Result);
                Complete(e.Result);
            }
            else if (RetryCount-- > 0)
                Download();
            else
                Complete(IO.File.ReadBytes(CacheFile));
        }

        private void Complete(byte[] Data)
        {
            BitmapImage img = null;
            if (Data != null)
            {
                try
                {
                    img = new BitmapImage();
                    img.SetSource(new MemoryStream(Data));
                }
                catch (Exception)
                {
                    img = null;
                }
            }
            iCompleteEventArgs args = new iCompleteEventArgs();
            args.Success = img != null;
            args.ObjContent = img;
            args.SetDicContent("Index", Index);
            if (OnCompleteEvent != null)
                OnCompleteEvent(this, args);
        }
    }
}
