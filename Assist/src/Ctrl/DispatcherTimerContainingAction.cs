using System;
using System.Windows.Threading;

namespace Assist.Ctrl
{
    /// <summary>
    /// 带有要执行的Action的计时器
    /// </summary>
    public class DispatcherTimerContainingAction : DispatcherTimer
    {
        public Action Action { get; set; }
    }
}
