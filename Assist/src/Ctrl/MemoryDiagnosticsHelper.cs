using System;
using System.Windows.Threading;
using Microsoft.Phone.Info;

namespace Assist.Ctrl
{
    /// <summary>
    /// 定时输出内存使用情况
    /// </summary>
    public static class MemoryDiagnosticsHelper
    {
        private static DispatcherTimer Timer;

        public static void Start(TimeSpan Interval, bool ShowPeak)
        {
            Timer = new DispatcherTimer { Interval = Interval };
            Timer.Tick += (s, e) => Debug.TraceFormat("内存:{0}K{1}", DeviceStatus.ApplicationCurrentMemoryUsage / 1024,
                ShowPeak ? " 峰值:" + DeviceStatus.ApplicationPeakMemoryUsage / 1024 + "K" : string.Empty);
            Timer.Start();
        }
    }
}
