using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using Assist.Event;
using Assist.Model;

namespace Assist.Net
{
    /// <summary>
    /// 图片队列下载器: 按加入顺序逐张下载, 每张完成时触发OnOneCompleteEvent, 全部完成时触发OnCompleteEvent
    /// </summary>
    public class ImagesLoader : iCompleteEvent
    {
        public delegate void OneCompleteEvent(bool Success, ImagesLoader Sender, int Index, BitmapImage Image);
        public event OneCompleteEvent OnOneCompleteEvent;
        public event CompleteEventHander OnCompleteEvent;

        /// <summary>
        /// 本批图片, 按任务顺序
        /// </summary>
        public List<ImageModel> ImgSourceList = new List<ImageModel>();

        private readonly List<KeyValuePair<string, int>> Tasks = new List<KeyValuePair<string, int>>();
        private int NextTask;
        private int Generation;
        private bool Running;
        private bool AllSuccess;
        private string CacheDir;

        /// <summary>
        /// 加入任务: Key为"Index"时序号为任务的位置, 为数字时序号为该数字
        /// </summary>
        public void AddUrlTask(string Url, string Key)
        {
            int index;
            if (!int.TryParse(Key, out index))
                index = Tasks.Count;
            Tasks.Add(new KeyValuePair<string, int>(Url, index));
        }

        public void BeginLoad(string CacheDir)
        {
            this.CacheDir = CacheDir;
            if (Running)
                return;
            Running = true;
            AllSuccess = true;
            ImgSourceList = new List<ImageModel>();
            LoadNext(Generation);
        }

        /// <summary>
        /// 停止并丢弃未完成的任务
        /// </summary>
        public void Stop()
        {
            Generation++;
            Tasks.Clear();
            NextTask = 0;
            Running = false;
        }

        private void LoadNext(int generation)
        {
            if (generation != Generation)
                return;
            if (NextTask >= Tasks.Count)
            {
                Stop();
                iCompleteEventArgs args = new iCompleteEventArgs();
                args.Success = AllSuccess;
                args.ObjContent = ImgSourceList;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (OnCompleteEvent != null)
                        OnCompleteEvent(this, args);
                });
                return;
            }
            KeyValuePair<string, int> task = Tasks[NextTask++];
            ImageLoader loader = new ImageLoader();
            loader.OnCompleteEvent += (Sender, e) =>
            {
                if (generation != Generation)
                    return;
                BitmapImage img = e.ObjContent as BitmapImage;
                ImgSourceList.Add(new ImageModel { Index = task.Value, Image = img });
                AllSuccess &= e.Success;
                if (OnOneCompleteEvent != null)
                    OnOneCompleteEvent(e.Success, this, task.Value, img);
                LoadNext(generation);
            };
            loader.Load(task.Key, task.Value, 3, CacheDir);
        }
    }
}
