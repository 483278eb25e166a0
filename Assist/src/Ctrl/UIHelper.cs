/*
 * Runs an action once after a delay: SetTimeout starts a dispatcher timer that carries the action,
 * and the shared tick handler stops that timer, invokes the action and unsubscribes.
 */
using System.Windows.Threading;
using System;

namespace Assist.Ctrl
{
    public static class UIHelper
    {
        public static void SetTimeout(int milliseconds, Action func)
        {
            var dt = new DispatcherTimerContainingAction { Interval = new TimeSpan(0, 0, 0, 0, milliseconds), Action = func };
            dt.Tick += _onTimeout;
            dt.Start();
        }

        static void _onTimeout(object sender, EventArgs arg)
        {
            var dt = sender as DispatcherTimerContainingAction;
            dt.Stop();
            dt.Action.Invoke();
            dt.Tick -= _onTimeout;
        }
    }
}
