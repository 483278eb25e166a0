/*
 * Counts how many seconds each ad and page pair stays on screen and reports shows and clicks to
 * the log endpoint. A one-second DispatcherTimer raises a shared counter. LogStart closes any open
 * pair and resets the counter, and LogEnd adds the counter to that pair's total in a table kept in
 * RuntimeStatus. UploadADShowInfo closes the open pair, posts every positive total in one request
 * and empties the table. SaveStatus closes the open pair and stores the table.
 */
using System.Collections.Generic;
using System.Text;
using Assist.Net;
using Assist.IO;
using System.Windows.Threading;
using System;
using Assist;

namespace QUAVERIA.Phone.BLLib.Data
{
    /// <summary>
    /// 广告记录器
    /// </summary>
    public class ADlog
    {
        //<原子>广告访问数据接口
        private string _InterfaceUrl;
        private int _uid;
        //当前广告ID与页码组合键
        private string adid_pagenumKey = string.Empty;
        //广告曝光停留时间，单位：秒
        private int ShowSecTime = 1;
        //广告停留时间记录表
        private Dictionary<string, int> ADShowTimeDic;
        //计时器
        private DispatcherTimer ReadingTimer = new DispatcherTimer();

        /// <summary>
        /// 广告日志操作类
        /// </summary>
        /// <param name="InterfaceUrlRoot"></param>
        /// <param name="Uid"></param>
        public ADlog(string InterfaceUrlRoot, int Uid)
        {
            _InterfaceUrl = InterfaceUrlRoot + "/vivalog/interface/log.jsp";
            _uid = Uid;

            // The timer ticks every second from construction onward and is not stopped here, so
            // ShowSecTime keeps growing between LogStart calls.
            ReadingTimer.Interval = new TimeSpan(0,0,1);
            ReadingTimer.Tick+=new EventHandler(ReadingTimer_Tick);
            ReadingTimer.Start();

            // Totals are carried across sessions through RuntimeStatus, and a fresh empty table is
            // used when none is stored.
            ADShowTimeDic = RuntimeStatus.Get<Dictionary<string,int>>(RuntimeStatus.Key_ADLog,new Dictionary<string, int>());
              
        }


        private void ReadingTimer_Tick(object sender, EventArgs e)
        {
            ShowSecTime++;
        }

        /// <summary>
        /// 开始停留计时
        /// </summary>
        /// <param name="ADID"></param>
        /// <param name="PageNum"></param>
        public void LogStart(int ADID, int PageNum)
        {
            // An empty key means no pair is open; otherwise the open pair is closed first so its
            // time is not lost.
            if (adid_pagenumKey.Length >0)
            {
                LogEnd();
            }

            // The key has the form "ADID,PageNum", so ad 12 on page 3 gives "12,3";
            // UploadADShowInfo splits it back on the comma.
            adid_pagenumKey = ADID+ "," + PageNum;

            // Counting starts at 1, so a pair closed before the first tick records one second, and
            // one closed after three ticks records 4.
            ShowSecTime = 1;
        }

        /// <summary>
        /// 停止停留计时，本次曝光停留记录完毕
        /// </summary>
        public void LogEnd()
        {
            //记录添加
            //再添加记录时，写入上一个数据
            if (ADShowTimeDic != null && adid_pagenumKey.Length>0)
            {
                // Repeated showings of the same pair add up, so 4 seconds and then 2 seconds store
                // 6.
                if (ADShowTimeDic.ContainsKey(adid_pagenumKey))
                {
                    int tempSecTime = ADShowTimeDic[adid_pagenumKey];
                    ADShowTimeDic[adid_pagenumKey] = tempSecTime + ShowSecTime;
                }
                else
                {
                    ADShowTimeDic.Add(adid_pagenumKey, ShowSecTime);
                }

                // Clearing the key turns a second LogEnd into a no-op, so time is not counted
                // twice.
                adid_pagenumKey = string.Empty;
            }

        }


        /// <summary>
        /// 广告点击记录
        /// </summary>
        /// <param name="ADID">ADIDJson返回</param>
        /// <param name="MagID">杂志ID</param>
        /// <param name="ADitemID">内容id</param>
        public void SentClickAD(int ADID, int MagID, string ADitemID)
        {
            if (NetworkStatus.HasNetwork)
            {
                WebRequestPostData creq = new WebRequestPostData(_InterfaceUrl);
                StringBuilder sbPostClickData = new StringBuilder();

                //格式
                sbPostClickData.Append("detail=wp_magadhit");
                Debug.TraceFormat("广告点击数据：{0}",ADID + "," + MagID + "," + ADitemID+";"+_uid);
                // For ad 12, magazine 5, item "a1" and uid 7, the posted body is
                // "detail=wp_magadhit12,5,a1:7". Without a network nothing is sent or kept.
                sbPostClickData.Append(ADID + "," + MagID + "," + ADitemID + ":" + _uid);

                creq.Post(sbPostClickData.ToString());
            }
        }

        /// <summary>
        /// 保存记录
        /// </summary>
        public void SaveStatus()
        {
            LogEnd();

            // Closing the open pair first puts its running seconds into the saved table.
            RuntimeStatus.Set<Dictionary<string, int>>(RuntimeStatus.Key_ADLog, ADShowTimeDic);
        }

        /// <summary>
        /// 广告展示
        /// 计时器执行，统计结果，调用后台接口反馈数据
        /// </summary>
        public void UploadADShowInfo(int MagID)
        {
            if (NetworkStatus.HasNetwork)
            {
                if (ADShowTimeDic == null)
                    ADShowTimeDic = new Dictionary<string, int>();

                //标记行为记录表是否非空
                bool hasData = false;

                //保存
                LogEnd();


                //初始化web请求
                WebRequestPostData creq = new WebRequestPostData(_InterfaceUrl);


                //上传数据初始化
                StringBuilder sbPostShowData = new StringBuilder();
                sbPostShowData.Append("detail=wp_magadshow");


                string[] keys;
                string adid, pagenum;
                foreach (string strItem in ADShowTimeDic.Keys)
                {
                    // Pairs whose total is zero or less are skipped and send nothing.
                    if (ADShowTimeDic[strItem] > 0)
                    {
                        keys = strItem.Split(',');
                        adid = keys[0];
                        pagenum = keys[1];

                        if (adid.Length > 0)
                        {
                            Debug.TraceFormat(
                                "广告行为数据：{0}",                        
                                   new object[] {adid + "," 
                                    + MagID + "," 
                                    + pagenum + "," 
                                    + ADShowTimeDic[strItem].ToString() + ";"});

                            // Each entry appends "adid,MagID,page,seconds;". Key "12,3" with 4
                            // seconds, MagID 5 and uid 7 gives "detail=wp_magadshow12,5,3,4;:7"
                            // once the uid suffix is added.
                            sbPostShowData.Append(adid + "," + MagID + "," + pagenum + "," + ADShowTimeDic[strItem].ToString() + ";");

                            if (!hasData) hasData = true;
                        }

                    }
                }

                sbPostShowData.Append(":"+_uid);

                // Nothing is posted when no entry qualified, but the table is still emptied after
                // the attempt.
                if (hasData)
                {
                    creq.Post(sbPostShowData.ToString());
                }
                //清除数据
                ADShowTimeDic = new Dictionary<string, int>();
            }
        }
    }
}
