/*
 * Keeps a list of collected magazines in app settings, each saved as a string array of ID, name,
 * ISSN, read date and cover URL, and rebuilds it as Magazine objects for display. RecordOnce
 * builds a record that AddLog puts at the front of the saved list. GetList fills MagCollectList
 * with placeholder covers and queues cover downloads. When those finish, the covers are copied in
 * by position and the list is passed on through OnCompleteEvent.
 */
namespace QUAVERIA.Phone.BLLib.Data
{
    using Assist.Event;
    using Assist.IO;
    using Assist.Net;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Media.Imaging;
    using QUAVERIA.Phone.BLLib.DataModel;

    public class MagCollect : iCompleteEvent
    {
        public ObservableCollection<Magazine> MagCollectList;
        private ImagesLoader objImagesLoader = new ImagesLoader();

        public MagCollect()
        {
            this.MagCollectList = new ObservableCollection<Magazine>();
            this.objImagesLoader.OnCompleteEvent += new CompleteEventHander(this.objImageLoader_OnCompleteEvent);
        }

        private void AddLog(Magazine Mag)
        {
            // Fetches the cover into "/Res/MagCollect", the same folder whose files Remove
            // deletes.
            new ImageLoader().Load(Mag.MagCoverUrl, -1, 3, "/Res/MagCollect");
            List<string[]> logList = this.GetLogList();
            List<string[]> loglistnew = new List<string[]>();
            string[] item = new string[] { Mag.MagID.ToString(), Mag.MagName, Mag.ISSN, Mag.ReadDate, Mag.MagCoverUrl };
            loglistnew.Add(item);
            int maxcount = 100;
            string magid = Mag.MagID.ToString();
            // Only the first 100 old records are scanned, so with 150 saved, the new list holds
            // the new record plus at most 100 old ones. An old record with the same ID is skipped,
            // so recording a magazine again moves it to the front.
            for (int i = 0; (i < logList.Count) && (i < maxcount); i++)
            {
                string[] log = logList[i];
                if (log[0] != magid)
                {
                    loglistnew.Add(log);
                }
            }
            AppSettings.Set<List<string[]>>(AppSettings.Key_MagCollect, loglistnew);
            AppSettings.Save();
        }

        public void GetList(int GetRowCount)
        {
            if (this.MagCollectList.Count > 0)
            {
                // Clearing first keeps repeated calls from stacking duplicate entries.
                this.MagCollectList.Clear();
            }
            List<string[]> logList = this.GetLogList();
            BitmapImage defaultImg = new BitmapImage(new Uri("/Res/ArtBack.jpg", UriKind.Relative));
            for (int i = 0; i < logList.Count; i++)
            {
                string[] log = logList[i];
                Magazine mag = new Magazine();
                // Element 0 must parse as an int; AddLog writes it with MagID.ToString().
                mag.MagID = int.Parse(log[0]);
                mag.MagName = log[1];
                mag.ISSN = log[2];
                mag.ReadDate = log[3];
                mag.MagCoverUrl = log[4];
                // One shared placeholder is shown until the loader replaces it.
                mag.MagCover = defaultImg;
                // Tasks are queued in list order, which the completion handler relies on when it
                // assigns covers by index.
                this.objImagesLoader.AddUrlTask(mag.MagCoverUrl, "Index");
                this.MagCollectList.Add(mag);
            }
            this.objImagesLoader.BeginLoad("/Res/MagCollect");
        }

        public List<string[]> GetLogList()
        {
            // When nothing has been saved yet, this yields an empty list.
            List<string[]> vlist = AppSettings.Get<List<string[]>>(AppSettings.Key_MagCollect, new List<string[]>());
            vlist.TrimExcess();
            return vlist;
        }

        public bool IsCollected(int MagID)
        {
            List<string[]> logList = this.GetLogList();
            string magid = MagID.ToString();
            for (int i = 0; i < logList.Count; i++)
            {
                // IDs are compared as strings, in the same form AddLog and Remove use.
                if (logList[i][0] == magid)
                {
                    return true;
                }
            }
            return false;
        }

        private void objImageLoader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            ImagesLoader loader = (ImagesLoader)Sender;
            for (int i = 0; i < loader.ImgSourceList.Count; i++)
            {
                // The i-th loaded image goes to the i-th magazine, so ImgSourceList must follow
                // the order in which GetList queued the URLs.
                this.MagCollectList[i].MagCover = loader.ImgSourceList[i].Image;
            }
            this.Event_OnCompleteEvent(e.Success);
        }

        public void RecordOnce(int MagID, string MagName, string MagCoverUrl)
        {
            // The name is split on spaces. "Reader 1234-5678" gives the name "Reader" and the ISSN
            // "1234-5678". "Reader Weekly Digest" keeps only "Reader" and leaves the ISSN empty.
            string[] MagNameParts = MagName.Split(new char[] { ' ' });
            Magazine mag = new Magazine {
                MagID = MagID,
                MagName = MagNameParts[0],
                ISSN = (MagNameParts.Length == 2) ? MagNameParts[1] : string.Empty,
                ReadDate = "添加时间:" + DateTime.Now.ToString("yy年MM月dd日 HH:mm"),
                MagCoverUrl = MagCoverUrl
            };
            this.AddLog(mag);
        }

        public int Remove(int MagID)
        {
            string[] log;
            List<string[]> logList = this.GetLogList();
            List<string[]> loglistnew = new List<string[]>();
            int index = -1;
            string magid = MagID.ToString();
            for (int i = 0; i < logList.Count; i++)
            {
                log = logList[i];
                if (log[0] != magid)
                {
                    loglistnew.Add(log);
                    continue;
                }
                index = i;
                // Each matching record's cached cover is deleted under the same folder and
                // URL-derived file name used when saving it; index ends as the index of the last
                // match, or -1 if none.
                File.DeleteFile(Assist.Net.URL.UrlToMD5FileName("/Res/MagCollect", log[4], null));
            }
            // The filtered list is saved even when nothing matched and index stays -1.
            AppSettings.Set<List<string[]>>(AppSettings.Key_MagCollect, loglistnew);
            AppSettings.Save();
            return index;
        }

        public event CompleteEventHander OnCompleteEvent;

        private void Event_OnCompleteEvent(bool Success)
        {
            // Subscribers get the whole MagCollectList as ObjContent. With no subscribers the
            // event is simply not raised.
            iCompleteEventArgs e = new iCompleteEventArgs {
                Success = Success,
                ObjContent = this.MagCollectList
            };
            if (this.OnCompleteEvent != null)
            {
                this.OnCompleteEvent(this, e);
            }
        }
    }
}
