using Assist.Event;
using Assist.Net;

namespace Assist.Data
{
    /// <summary>
    /// 列表数据接口的基类: 下载接口文本后交给子类的BindToList
    /// </summary>
    public abstract class DataListBase : iCompleteEvent
    {
        public event CompleteEventHander OnCompleteEvent;

        /// <summary>
        /// 接口地址: 根目录 + 接口路径 + 固定参数
        /// </summary>
        public string InterfaceUrl;
        private readonly string IgnoreParameter;

        protected DataListBase(string InterfaceUrlRoot, string InterfacePath, string UrlParameter, string IgnoreParameter)
        {
            InterfaceUrl = InterfaceUrlRoot + InterfacePath + UrlParameter;
            this.IgnoreParameter = IgnoreParameter;
        }

        /// <summary>
        /// 加载数据, Url为null时用InterfaceUrl
        /// </summary>
        public void Load(bool LocalFirst, string Url)
        {
            StringLoader loader = new StringLoader();
            loader.OnCompleteEvent += new CompleteEventHander(loader_OnCompleteEvent);
            loader.Load(Url ?? InterfaceUrl, LocalFirst, 3, "Temp", IgnoreParameter);
        }

        void loader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {
            if (e.Success)
                BindToList(true, e.StrContent);
            else
                Event_OnCompleteEvent(false, null);
        }

        public abstract void BindToList(bool IsSuccess, string BindList);

        protected void Event_OnCompleteEvent(bool Success, object Content)
        {
            iCompleteEventArgs args = new iCompleteEventArgs();
            args.Success = Success;
            args.ObjContent = Content;
            Event_OnCompleteEvent(args);
        }

        protected void Event_OnCompleteEvent(iCompleteEventArgs Args)
        {
            if (OnCompleteEvent != null)
                OnCompleteEvent(this, Args);
        }
    }
}
