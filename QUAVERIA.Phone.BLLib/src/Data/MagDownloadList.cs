/*
 * Keeps a persisted list of downloaded magazines in application settings, stored newest first as
 * string arrays of id, name, ISSN, added-time text and cover URL. RecordOnce builds an entry from
 * a name split on a space, and AddLog starts a cover download and writes the entry to the front.
 * GetList fills DataList with placeholder covers and queues every cover URL on one shared
 * ImagesLoader. The loader's completion handler copies the loaded images into DataList by position
 * and then raises OnCompleteEvent with DataList. Remove and IsDownload search the stored list by
 * id.
 */
using System;
using System.Collections.Generic;
using Assist.Net;
using System.Windows.Media.Imaging;
using Assist.Event;
using System.Collections.ObjectModel;
using Assist.IO;
namespace QUAVERIA.Phone.BLLib.Data
{
    /// <summary>
    /// 读取下载列表
    /// </summary>
    public class MagDownloadList : iCompleteEvent
    {
        /// <summary>
        /// Completion subscribers; the arguments carry the success flag and DataList as content.
        /// </summary>
        CompleteEventHander _OnCompleteEvent;
        public event CompleteEventHander OnCompleteEvent
        {
            add { _OnCompleteEvent += value; }
            remove { _OnCompleteEvent -= value; }
        }

        private void Event_OnCompleteEvent(bool Success)
        {
            iCompleteEventArgs _iCompleteEventArgs = new iCompleteEventArgs();
            _iCompleteEventArgs.Success = Success;
            _iCompleteEventArgs.ObjContent = DataList;
            if (_OnCompleteEvent != null)
            {
                _OnCompleteEvent(this, _iCompleteEventArgs);
            }
        }


        /// <summary>
        /// One loader shared by all GetList calls; its completion handler is subscribed once, in
        /// the constructor.
        /// </summary>
        ImagesLoader objImagesLoader = new ImagesLoader();

        /// <summary>
        /// 数据列表
        /// </summary>
        public ObservableCollection<QUAVERIA.Phone.BLLib.DataModel.Magazine> DataList;

        public MagDownloadList()
        {
            DataList = new ObservableCollection<QUAVERIA.Phone.BLLib.DataModel.Magazine>();
            objImagesLoader.OnCompleteEvent += new CompleteEventHander(objImageLoader_OnCompleteEvent);
        }

        /// <summary>
        /// 记录一次
        /// </summary>
        /// <param name="MagCoverUrl"></param>
        /// <param name="MagName"></param>
        public void RecordOnce(int MagID, string MagName, string MagCoverUrl)
        {
            // "A B" gives name "A" and ISSN "B"; a name with no space, or with two or more spaces,
            // keeps only the first part and gets an empty ISSN.
            string[] MagNameParts = MagName.Split(' ');
            QUAVERIA.Phone.BLLib.DataModel.Magazine mag = new QUAVERIA.Phone.BLLib.DataModel.Magazine();
            mag.MagID = MagID;
            mag.MagName = MagNameParts[0];
            mag.ISSN = (MagNameParts.Length == 2) ? MagNameParts[1] : string.Empty;
            // Stored as display text: a prefix plus the current time in a two-digit year, month,
            // day, hour and minute pattern.
            mag.ReadDate = "添加时间:" + System.DateTime.Now.ToString("yy年MM月dd日 HH:mm");
            mag.MagCoverUrl = MagCoverUrl;
            AddLog(mag);
        }
        private static readonly string AppSettings_MagDownKey = "AppSettings_MagDownKey";
        /// <summary>
        /// 移除，要先加载数据
        /// </summary>
        public int Remove(int MagID)
        {
            List<string[]> loglist = GetLogList();
            List<string[]> loglistnew = new List<string[]>();
            int id = -1;
            string magid = MagID.ToString();
            for (int i = 0; i < loglist.Count; i++)
            {
                string[] item = loglist[i];
                if (item[0] != magid)
                {
                    loglistnew.Add(item);
                }
                else
                {
                    id = i;
                    Assist.IO.Directory.ClearDirFiles("/Mag/" + magid);

                    Assist.IO.File.DeleteFile(Assist.Net.URL.UrlToMD5FileName("/Res/MagDown", item[4]));
                }
            }
            AppSettings.Set(AppSettings_MagDownKey, loglistnew);
            AppSettings.Save();
            return id;
        }

        public void GetList(int GetRowCount)
        {

            if (DataList.Count > 0)
            {
                DataList.Clear();
            }

            // Each stored entry needs five fields and a numeric id, or int.Parse or the indexing
            // below throws.
            List<string[]> loglist = GetLogList();

            // One placeholder image is shared by every item until its real cover loads.
            BitmapImage defaultImg = new BitmapImage(new Uri("/Res/ArtBack.jpg", UriKind.Relative));

            for (int i = 0; i < loglist.Count; i++)
            {
                string[] item = loglist[i];

                QUAVERIA.Phone.BLLib.DataModel.Magazine _Mag = new QUAVERIA.Phone.BLLib.DataModel.Magazine();
                _Mag.MagID = int.Parse(item[0]);
                _Mag.MagName = item[1];
                _Mag.ISSN = item[2];
                _Mag.ReadDate = item[3];
                _Mag.MagCoverUrl = item[4];
                _Mag.MagCover = defaultImg;//没有下载时用封面加载
                objImagesLoader.AddUrlTask(_Mag.MagCoverUrl, "Index");

                //下载一个新项
                DataList.Add(_Mag);
            }
            // Loading starts once, after all cover tasks are queued.
            objImagesLoader.BeginLoad("/Res/MagDown");
        }
        private void objImageLoader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            ImagesLoader imgloaderList = (ImagesLoader)Sender;
            // Images are assigned by position, so index i in the loader's list must match the
            // order in which GetList queued the covers.
            for (int i = 0; i < imgloaderList.ImgSourceList.Count; i++)
            {
                DataList[i].MagCover = imgloaderList.ImgSourceList[i].Image;
            }
            Event_OnCompleteEvent(e.Success);
        }

        /// <summary>
        /// 用杂志ID判断是否已经下载
        /// </summary>
        /// <param name="MagID"></param>
        /// <returns></returns>
        public bool IsDownload(int MagID)
        {
            // Linear scan of the stored list; true as soon as any entry's id text matches.
            List<string[]> loglist = GetLogList();
            string magid = MagID.ToString();
            for (int i = 0; i < loglist.Count; i++)
            {
                string[] item = loglist[i];
                if (item[0] == magid)
                {
                    return true;
                }
            }
            return false;
        }


        private void AddLog(QUAVERIA.Phone.BLLib.DataModel.Magazine Mag)
        {
            // Starts the cover download into the same folder that Remove deletes from.
            new ImageLoader().Load(Mag.MagCoverUrl, -1, 3, "/Res/MagDown");

            List<string[]> loglist = GetLogList();
            List<string[]> loglistnew = new List<string[]>();

            string[] CoverMag = new string[] { Mag.MagID.ToString(), Mag.MagName, Mag.ISSN, Mag.ReadDate, Mag.MagCoverUrl };
            loglistnew.Insert(0, CoverMag);
            int maxcount = 100;
            string magid = Mag.MagID.ToString();
            //剩余记录
            for (int i = 0; i < loglist.Count && i < maxcount; i++)
            {

                string[] item = loglist[i];
                if (item[0] != magid)
                {
                    loglistnew.Add(item);
                }
            }
            AppSettings.Set(AppSettings_MagDownKey, loglistnew);
            AppSettings.Save();
        }

        /// <summary>
        /// 获取列表,不解码了最新的在前面
        /// </summary>
        public List<string[]> GetLogList()
        {
            // Returns an empty list when the key is missing; TrimExcess only shrinks the list's
            // spare capacity.
            List<string[]> LogList = AppSettings.Get<List<string[]>>(AppSettings_MagDownKey, new List<string[]>());
            LogList.TrimExcess();//删除空余空间
            return LogList;
        }


    }
}
