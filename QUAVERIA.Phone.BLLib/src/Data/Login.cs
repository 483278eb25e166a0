/*
 * Logs the device in to the data service and keeps the returned user and session ids in app
 * settings. The constructor builds the login URL from platform, client version, device id, device
 * name, OS and install version. UserLogin adds any saved uid and loads the reply. When the reply
 * holds a login element, uid and sid are stored and update details are read from a block named
 * "system" before success is reported through OnCompleteEvent. GetTagList, also here, reads tag
 * names from a taglist reply.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Linq;
using Assist;
using Assist.Net;
using Assist.Event;
using Assist.IO;


namespace QUAVERIA.Phone.BLLib.Data
{
    /// <summary>
    /// 用以登录后台必须取得sid参数以便访问其他访问类.
    /// 实现程序集Assist.Event.iCompleteEvent
    /// </summary>
    public class Login:iCompleteEvent
    {
        /// <summary>
        /// 用以登录后台必须取得sid参数以便访问其他访问类.
        /// 构造方法
        /// </summary>
        /// <param name="InterfaceRoot">接口根目录</param>
        public Login(string InterfaceRoot, string Client_Version, string Product_Ver)
        {
            // Both ids start as "0", the same value UserLogin reads as "none saved".
            SessionID = "0";
            UserID = "0";
            ClientVersion = Client_Version;
            InterfaceLoginUrl = InterfaceRoot + "/DataService/interface/login.jsp?platform=wp"
                + "&clientversion=" + ClientVersion
                + "&mid=" + Assist.Info.GetDriverID
                + "&device=" + Assist.Info.Manufacturer + ";" + Assist.Info.DeviceName
                + "&os=" + Assist.Info.OperatingSystem
                + "&installversion=" + Product_Ver;
        }

        /// <summary>
        /// 执行用户登录.
        /// 以本地保存的uid参数（如果存在).
        /// </summary>
        public void UserLogin()
        {
            // The saved ids are reloaded on each call, so a login saved earlier is picked up.
            UserID = AppSettings.Get<string>(AppSettingKey_UserID,"0");
            SessionID = AppSettings.Get<string>(AppSettingKey_SessionID,"0");

            // The uid is appended to a copy of the URL, so a second call on the same instance
            // does not append it again.
            string LoginUrl = InterfaceLoginUrl;
            // A uid of "0" means none is known, and the server is asked without one.
            if(UserID != "0")
                LoginUrl += "&uid="+  UserID;

            StringLoader objStringLoader = new StringLoader();
            objStringLoader.OnCompleteEvent +=new CompleteEventHander(objStringLoader_OnCompleteEvent);

            if (NetworkStatus.HasNetwork)
            {
                Debug.TraceFormat("登录接口地址是:{0}", LoginUrl);
                objStringLoader.Load(LoginUrl, false, 3, "Temp", null);
            }
            else
            {
                // When offline the request is skipped, and failure is reported with the ids just
                // read from settings.
                Event_OnCompleteEvent(false);
            }
        }

        /// <summary>
        /// 完成事件句柄处理方法.
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="e"></param>
        void objStringLoader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            Debug.TraceFormat("已经取得登录数据,是否成功{0}",e.Success);
            if (e.Success)
            {
                XDocument xLogin = null;
                try { xLogin = XDocument.Parse(e.StrContent); } catch (Exception) { }

                // A reply that is not XML or has no login root counts as a failure and leaves the
                // previously stored ids untouched.
                XElement xeLogin = xLogin == null ? null : xLogin.Element("login");
                if (xeLogin != null)
                {
                    //输出参数到全局
                    UserID = xeLogin.Attribute("uid").Value;
                    // The uid and sid attributes are read without a presence check, so a missing
                    // one throws here.
                    SessionID = xeLogin.Attribute("sid").Value;
                    AppSettings.Set(AppSettingKey_UserID, UserID);
                    AppSettings.Set(AppSettingKey_SessionID, SessionID);
                    // Saving makes these ids the ones the next UserLogin sends.
                    AppSettings.Save();
                    //登录成功后寻找更新信息.

                    IEnumerable<XElement> SystemBlock = xeLogin.Elements("block");
                    foreach (XElement XeBlock in SystemBlock)
                    {
                        // Blocks with any other name are ignored. If several are named "system",
                        // the values of the last one remain. isUpdateInfo is never cleared here,
                        // so once set it stays true on this instance.
                        if (XeBlock.Attribute("name").Value == "system")
                        {
                            isUpdateInfo = true;
                            UpdateMsg = XeBlock.Element("item").Attribute("name").Value;
                            UpdateType = int.Parse(XeBlock.Element("item").Attribute("type").Value);
                            ContentIdentifier = XeBlock.Element("item").Attribute("url").Value;
                            Key = XeBlock.Element("item").Attribute("key").Value;
                        }
                    }

                    Event_OnCompleteEvent(true);
                }
                else
                {

                    Event_OnCompleteEvent(false);
                }
            }
            else
            {
                Event_OnCompleteEvent(false);
            }
        }

        //登录执行接口参数
        private string ClientVersion = string.Empty;
        private string InterfaceLoginUrl;

        //当前UID
        private string UserID;
        private const string AppSettingKey_UserID = "UserID";
        //当前SID
        private string SessionID;
        private const string AppSettingKey_SessionID = "SessionID";

        //接口参数
        public bool isUpdateInfo=false;
        public string UpdateMsg = string.Empty;
        public string ContentIdentifier = string.Empty;
        public int UpdateType;
        public string Key = string.Empty;

        //OnCompleteEvent实现
        public event CompleteEventHander OnCompleteEvent;
        private void Event_OnCompleteEvent(bool Success)
        {
            iCompleteEventArgs cea = new iCompleteEventArgs();
            // Listeners get uid, sid and client version separated by newlines, for example
            // "123\nabc\n1.5.0", on success and on failure alike.
            cea.StrContent = UserID + "\n" + SessionID + "\n" + ClientVersion;
            cea.Success = Success;
            if (OnCompleteEvent != null)
            {
                OnCompleteEvent(this, cea);
            }
        }

    }

    /// <summary>
    /// Loads the tag list reply and collects each item's name attribute in document order.
    /// </summary>
    public class GetTagList : Assist.Data.DataListBase
    {
        public List<string> DataList;

        public GetTagList(string InterfaceUrlRoot,string UrlParameter)
            :base(InterfaceUrlRoot, "/DataService/interface/andrd_getTagList.jsp", UrlParameter,"sid")
        {
             DataList = new List<string>();   
        }

        public override void BindToList(bool IsSuccess, string BindList)
        {
            XDocument xdoc = XDocument.Parse(BindList);

            XElement listNode = xdoc.Element("wml").Element("card").Element("taglist");
            XElement itemNode;

            // Every child of taglist is cast to XElement, so a text node among them would fail the
            // cast.
            foreach (var node in listNode.Nodes())
            {
                itemNode = (XElement)node;
                // DataList is not cleared here, so a second bind on the same instance appends to
                // the earlier names.
                DataList.Add(itemNode.Attribute("name").Value);
            }

            DataList.TrimExcess();
            base.Event_OnCompleteEvent(IsSuccess, DataList); 
        }
    }

}
