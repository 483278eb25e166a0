using System.Collections.Generic;

namespace Assist.Event
{
    /// <summary>
    /// 完成事件处理器
    /// </summary>
    public delegate void CompleteEventHander(object Sender, iCompleteEventArgs e);

    /// <summary>
    /// 带完成事件的类
    /// </summary>
    public interface iCompleteEvent
    {
        event CompleteEventHander OnCompleteEvent;
    }

    /// <summary>
    /// 完成事件参数: 是否成功, 文本内容, 对象内容和按键取值的附加内容
    /// </summary>
    public class iCompleteEventArgs
    {
        public bool Success { get; set; }
        public string StrContent { get; set; }
        public object ObjContent { get; set; }

        private readonly Dictionary<string, object> DicContent = new Dictionary<string, object>();

        public void SetDicContent(string Key, object Value)
        {
            DicContent[Key] = Value;
        }

        public T GetDicContent<T>(string Key)
        {
            return (T)DicContent[Key];
        }
    }

    /// <summary>
    /// 异常事件处理器
    /// </summary>
    public delegate void ExceptionEventHander(object Sender, iExceptionEventArgs e);

    public interface iExceptionEvent
    {
        event ExceptionEventHander OnExceptionEvent;
    }

    public class iExceptionEventArgs
    {
        public string ExceptionMsg { get; set; }
    }
}
