// Stand-in for the Windows Phone 7.1 SDK, not the platform: one UI thread with a dispatcher,
// its timers and a SynchronizationContext that brings WebClient completions back to it.
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();
        internal Thread Thread;
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        internal PhoneSynchronizationContext Context;
        readonly Queue<Action> queue = new Queue<Action>();
        readonly AutoResetEvent signal = new AutoResetEvent(false);

        public bool CheckAccess() { return Thread.CurrentThread == this.Thread; }

        public void BeginInvoke(Action a)
        {
            lock (queue) queue.Enqueue(a);
            signal.Set();
        }

        /// <summary>Makes the calling thread the UI thread.</summary>
        internal void Attach()
        {
            Thread = Thread.CurrentThread;
            Context = new PhoneSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(Context);
            lock (queue) queue.Clear();
            Timers.Clear();
        }

        /// <summary>Runs what is queued and the timers that are due; true when anything ran.</summary>
        internal bool RunOnce(Action<Exception> fail)
        {
            bool ran = false;
            while (true)
            {
                Action a;
                lock (queue) { if (queue.Count == 0) break; a = queue.Dequeue(); }
                ran = true;
                try { a(); } catch (Exception e) { fail(e); }
            }
            foreach (var t in Timers.ToArray())
            {
                if (!t.IsEnabled || t.Due > DateTime.UtcNow) continue;
                t.Due = DateTime.UtcNow + t.Interval;
                t.Ticked = true;
                ran = true;
                try { t.RaiseTick(); } catch (Exception e) { fail(e); }
            }
            return ran;
        }

        /// <summary>Nothing queued, nothing in flight and no short timer waiting for its first tick.</summary>
        internal bool IsIdle
        {
            get
            {
                lock (queue) if (queue.Count > 0) return false;
                return Context.InFlight == 0 && !Timers.Any(t => t.IsEnabled && !t.Ticked && t.Interval <= TimeSpan.FromSeconds(1));
            }
        }

        internal void Wait(int ms) { signal.WaitOne(ms); }
    }

    public class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;
        internal DateTime Due;
        internal bool Ticked;

        public void Start()
        {
            Due = DateTime.UtcNow + Interval;
            Ticked = false;
            IsEnabled = true;
            if (!Dispatcher.UI.Timers.Contains(this)) Dispatcher.UI.Timers.Add(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            Dispatcher.UI.Timers.Remove(this);
        }

        internal void RaiseTick() { if (Tick != null) Tick(this, EventArgs.Empty); }
    }

    /// <summary>Posts to the UI dispatcher and counts the asynchronous operations in flight; one per start of the phone, so work left by an earlier start is dropped.</summary>
    class PhoneSynchronizationContext : SynchronizationContext
    {
        internal int InFlight;

        public override void Post(SendOrPostCallback d, object state)
        {
            if (Dispatcher.UI.Context == this) Dispatcher.UI.BeginInvoke(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Dispatcher.UI.CheckAccess()) { d(state); return; }
            var done = new ManualResetEventSlim();
            Dispatcher.UI.BeginInvoke(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        public override void OperationStarted() { Interlocked.Increment(ref InFlight); }
        public override void OperationCompleted() { Interlocked.Decrement(ref InFlight); }
        public override SynchronizationContext CreateCopy() { return this; }
    }
}

namespace System.Windows
{
    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public System.Windows.Threading.Dispatcher Dispatcher { get { return System.Windows.Threading.Dispatcher.UI; } }
    }
}
