/*
 * Keeps a reading history of magazines in application settings and turns it into a bindable list.
 * Each entry is a five-element string array of ID, name, ISSN, read time and cover URL, stored
 * newest first under Key_MagReadLog. RecordOnce and AddLog move the magazine just read to the
 * front and start saving its cover under /Res/ReadLog. GetList builds ReadLogList from the stored
 * entries and loads those saved covers, raising the completion event with ReadLogList once they
 * are processed; Remove drops every entry for one ID and deletes its cached cover.
 */
using System;
using Assist.Net;
using Assist.IO;
using System.Collections.ObjectModel;
using QUAVERIA.Phone.BLLib.DataModel;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Assist.Event;

namespace QUAVERIA.Phone.BLLib.Data
{
    public class ReadLog : Assist.Event.iCompleteEvent
    {
        #region 事件定义 勿删
        public event Assist.Event.CompleteEventHander OnCompleteEvent;
        private void Event_OnCompleteEvent(bool Success)
        {
            Assist.Event.iCompleteEventArgs oArgs = new Assist.Event.iCompleteEventArgs();
            oArgs.Success = Success;
            oArgs.ObjContent = ReadLogList;
            if (OnCompleteEvent != null)
                OnCompleteEvent(this, oArgs);
        }
        #endregion

        /// <summary>
        /// 阅读历史列表取得后存入此List，可直接绑定
        /// </summary>
        public ObservableCollection<Magazine> ReadLogList;
        /// <summary>
        /// Created with the object and wired once in the constructor, so every GetList call queues
        /// onto this same loader.
        /// </summary>
        ImagesLoader objImagesLoader_ReadLogList = new ImagesLoader();
        public ReadLog()
        {
            ReadLogList = new ObservableCollection<Magazine>();
            objImagesLoader_ReadLogList.OnCompleteEvent += new CompleteEventHander(objImagesLoader_ReadLogList_OnCompleteEvent);
        }

        /// <summary>
        /// 阅读一次，记录一次信息
        /// </summary>
        /// <param name="MagID">杂志ID</param>
        /// <param name="MagName">杂志名称(必须Spilt(' ') MagName[0]杂志名称 MagName[1]ISSN)</param>
        /// <param name="MagCoverUrl">杂志封面URL</param>
        public void RecordOnce(int MagID, string MagName, string MagCoverUrl)
        {
            string[] MagNameParts = MagName.Split(' ');
            // MagName is split on spaces: "Foo X1" gives name Foo and ISSN X1, while "Foo" or "A B
            // C" leaves ISSN empty and keeps only the first word as the name.
            Magazine objMag = new Magazine { MagID = MagID, MagName = MagNameParts[0], ISSN = MagNameParts.Length == 2 ? MagNameParts[1] : string.Empty, ReadDate = "上次阅读:" + DateTime.Now.ToString("yy年MM月dd日 HH:mm"), MagCoverUrl = MagCoverUrl };
            AddLog(objMag);
        }

        /// <summary>
        /// 删除单个杂志阅读Log
        /// </summary>
        /// <param name="MagID"></param>
        /// <returns>被删除的数据在列表中的Index</returns>
        public int Remove(int MagID)
        {
            List<string[]> ALS = GetLogList();
            List<string[]> TempALS = new List<string[]>();
            int Index = -1;
            string MagIDString = MagID.ToString();
            for(int i=0;i<ALS.Count;i++)
            {
                string[] log=ALS[i];
                // Entries are compared by ID string and every match is dropped. Index ends as the
                // position of the last match, or -1 if there is none.
                if (log[0] != MagIDString)
                {
                    TempALS.Add(log);
                }
                else
                {
                    Index= i;
                    // The cached cover is found from the stored URL through URL.UrlToMD5FileName
                    // under /Res/ReadLog, the folder AddLog downloads into.
                    File.DeleteFile(URL.UrlToMD5FileName("/Res/ReadLog", log[4], null));//删除图片文件
                }
            }
            AppSettings.Set<List<string[]>>(AppSettings.Key_MagReadLog, TempALS);
            AppSettings.Save();//删除原log中的所有对应的杂志ID
            return Index;
        }
        /// <summary>
        /// 获取阅读log所有，并放入ReadLogList按时间排序
        /// </summary>
        public void GetList(int GetRowCount)
        {
            if (ReadLogList.Count > 0)
                ReadLogList.Clear();

            List<string[]> ALS = GetLogList();
            // The number shown comes from settings, read as a double and truncated, with 50 as the
            // default; the stored list may hold more entries than this.
            int AppSettingReadLogCount = (int)AppSettings.Get<double>(AppSettings.Key_MagReadLogListCount, 50); //初始化阅读列表的数量为50，因为职能删除此次打开的故50也只能用于显示列表
            // One placeholder bitmap is shared by every entry until the covers arrive.
            BitmapImage backImg = new BitmapImage(new Uri("/Res/ArtBack.jpg", UriKind.Relative));
            for (int i = 0; i < ALS.Count && i < AppSettingReadLogCount; i++)
            {
                string[] log = ALS[i];
                Magazine ObjMag = new Magazine();
                ObjMag.MagID = int.Parse(log[0]);
                ObjMag.MagName = log[1];
                ObjMag.ISSN = log[2];
                ObjMag.ReadDate = log[3];
                ObjMag.MagCoverUrl = log[4];
                ObjMag.MagCover = backImg;
                objImagesLoader_ReadLogList.AddUrlTask(ObjMag.MagCoverUrl, "Index");

                ReadLogList.Add(ObjMag);
            }
            // Covers are read from /Res/ReadLog, the folder AddLog saves them to.
            objImagesLoader_ReadLogList.BeginLoad("/Res/ReadLog");
        }
        void objImagesLoader_ReadLogList_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            ImagesLoader objImgLoader = Sender as ImagesLoader;

            for (int i = 0; i < objImgLoader.ImgSourceList.Count; i++)
            {
                // Images are copied by position into ReadLogList, which matches because tasks were
                // queued in list order.
                ReadLogList[i].MagCover = objImgLoader.ImgSourceList[i].Image;
            }
            Event_OnCompleteEvent(e.Success);
        }
        /// <summary>
        /// 添加一个新纪录
        /// </summary>
        /// <param name="Mag"></param>
        private void AddLog(Magazine Mag)
        {
            #region 记录的封面在此处下载保存
            ImageLoader objImage = new ImageLoader();

            //下载封面
            objImage.Load(Mag.MagCoverUrl, -1, 3, "/Res/ReadLog");
            #endregion

            List<string[]> ALS = GetLogList();
            //在集合中找到此ID杂志number并上移动到第一的位置
            List<string[]> NewALS = new List<string[]>();
            string[] log = new string[5] { Mag.MagID.ToString(), Mag.MagName, Mag.ISSN, Mag.ReadDate, Mag.MagCoverUrl };
            NewALS.Insert(0, log);

            int AppSettingReadLogCount = 100;
            #region 更新log
            string MagIDString = Mag.MagID.ToString();
            // At most 100 old entries are scanned, so the saved list holds at most 101 entries,
            // with the new one first. An old entry with the same ID is skipped, so reading a
            // magazine again moves it to the top instead of duplicating it.
            for (int i = 0; i < ALS.Count && i < AppSettingReadLogCount; i++)
            {
                log = ALS[i];
                if (log[0] != MagIDString)//添加除自己以外的杂志
                {
                    NewALS.Add(log);
                }
            }
            AppSettings.Set<List<string[]>>(AppSettings.Key_MagReadLog, NewALS);
            AppSettings.Save();
            #endregion
        }

        /// <summary>
        /// 不存在将自动创立List至IsolatedStrageSettings标准key中
        /// </summary>
        /// <returns></returns>
        private List<string[]> GetLogList()
        {
            #region 读取阅读列表
            // Returns the stored list, or a new empty list when the key is absent; nothing is
            // written back here.
            List<string[]> ALS = AppSettings.Get<List<string[]>>(AppSettings.Key_MagReadLog, new List<string[]>());
            ALS.TrimExcess();

            #endregion

            return ALS;
        }
    }
}
