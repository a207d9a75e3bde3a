// Stand-in for the Windows Phone 7.1 / Silverlight runtime (System.Windows.Threading): one UI thread whose
// queued work (BeginInvoke, DispatcherTimer ticks) is run by the host through Dispatcher.RunPending().
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        internal static readonly Dispatcher UIDispatcher = new Dispatcher();
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();
        static readonly AutoResetEvent signal = new AutoResetEvent(false);
        static Thread uiThread;
        internal static int backgroundWork;
        internal static int session;

        /// <summary>Host API: how many stand-in downloads (BitmapImage http sources) are still running.</summary>
        public static int BackgroundWorkCount => Volatile.Read(ref backgroundWork);

        Dispatcher() { }

        /// <summary>True on the thread that runs the queue (the first thread that pumped it, or any thread before that).</summary>
        public bool CheckAccess() => uiThread == null || uiThread == Thread.CurrentThread;

        public DispatcherOperation BeginInvoke(Action a) => Post(a);

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args) => Post(() => d.DynamicInvoke(args));

        static DispatcherOperation Post(Action a)
        {
            lock (gate) queue.Enqueue(a);
            signal.Set();
            return new DispatcherOperation();
        }

        /// <summary>Host API: the thread that calls this is the UI thread. Runs every queued action and every
        /// due timer tick (including work queued meanwhile) and returns how many ran. Exceptions go to
        /// Application.UnhandledException; unhandled ones are rethrown.</summary>
        public static int RunPending()
        {
            uiThread = Thread.CurrentThread;
            int n = 0;
            var ticked = new HashSet<DispatcherTimer>();   // each timer ticks at most once per call
            while (true)
            {
                Action a = null;
                lock (gate)
                {
                    if (queue.Count > 0) a = queue.Dequeue();
                    else
                    {
                        DateTime now = DateTime.UtcNow;
                        foreach (var t in timers)
                            if (t.due <= now && ticked.Add(t)) { t.due = now + (t.Interval > TimeSpan.Zero ? t.Interval : TimeSpan.FromMilliseconds(1)); var tt = t; a = tt.RaiseTick; break; }
                    }
                }
                if (a == null) return n;
                n++;
                Run(a);
            }
        }

        static void Run(Action a)
        {
            try { a(); }
            catch (Exception ex)
            {
                if (!Application.ReportUnhandled(ex)) throw;
            }
        }

        /// <summary>Host API: true when actions are queued (timers not counted).</summary>
        public static bool HasPendingWork { get { lock (gate) return queue.Count > 0; } }

        /// <summary>Host API: the next time a running DispatcherTimer is due, or null when none runs.</summary>
        public static DateTime? NextTimerDue
        {
            get
            {
                lock (gate)
                {
                    DateTime? next = null;
                    foreach (var t in timers) if (next == null || t.due < next) next = t.due;
                    return next;
                }
            }
        }

        /// <summary>Host API: blocks until work is queued from any thread or the timeout passes.</summary>
        public static bool WaitForWork(TimeSpan timeout)
        {
            if (HasPendingWork) return true;
            if (timeout < TimeSpan.Zero) timeout = TimeSpan.Zero;
            return signal.WaitOne(timeout) || HasPendingWork;
        }

        /// <summary>Host API: drops queued work and running timers (a fresh start between tests).</summary>
        public static void Reset()
        {
            lock (gate) { queue.Clear(); timers.Clear(); }
            uiThread = null;
            Interlocked.Increment(ref session);
            Volatile.Write(ref backgroundWork, 0);
        }

        internal static void AddTimer(DispatcherTimer t) { lock (gate) if (!timers.Contains(t)) timers.Add(t); signal.Set(); }
        internal static void RemoveTimer(DispatcherTimer t) { lock (gate) timers.Remove(t); }
    }

    public sealed class DispatcherOperation { }

    public class DispatcherTimer
    {
        internal DateTime due;
        public DispatcherTimer() { }
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            due = DateTime.UtcNow + Interval;
            IsEnabled = true;
            Dispatcher.AddTimer(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            Dispatcher.RemoveTimer(this);
        }

        internal void RaiseTick() { if (IsEnabled) Tick?.Invoke(this, EventArgs.Empty); }
    }
}
