// Stand-in for the phone itself (the start): creates App as the phone does, raises the lifetime events,
// opens the manifest's default page and plays the screen, keys and sensors through typed commands.
// Runs every command on the UI thread, then the queued work until the app is idle. Tests use it in-process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Server;

namespace PhoneHost
{
    public sealed partial class Phone : IPhoneDevice, IDisposable
    {
        static readonly System.Globalization.CultureInfo startCulture = Thread.CurrentThread.CurrentCulture, startUICulture = Thread.CurrentThread.CurrentUICulture;
        readonly string previousServerSetting;
        readonly bool ownsServer;
        string clipboard;
        string[] pictures = new string[0];

        /// <summary>Where the printed lines go (Console.Out unless given).</summary>
        public TextWriter Output { get; }

        /// <summary>The in-process server (started here, or the one passed in); null when DRATANIA_SERVER named another.</summary>
        public StandInServer Server { get; }

        /// <summary>How message boxes are answered ("ok"/"cancel"); by default from Answers, else "ok".</summary>
        public Func<string> ReadAnswer { get; set; }
        public Queue<string> Answers { get; } = new Queue<string>();

        /// <summary>How long a command may keep the app busy.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(20);

        /// <summary>True after quit, after the back key left the first page, or after an exception the app left unhandled.</summary>
        public bool Exited => PhoneDevice.ExitRequested || crashed;
        bool crashed;

        /// <summary>The page on screen.</summary>
        public PhoneApplicationPage Page => PhoneDevice.CurrentPage;

        /// <summary>The phone. <paramref name="storeFolder"/>: the folder that holds the isolated store and the saved pictures (null: the usual ones);
        /// <paramref name="server"/>: a running stand-in server to use; otherwise one is started in-process unless
        /// DRATANIA_SERVER is set.</summary>
        public Phone(TextWriter output = null, string storeFolder = null, StandInServer server = null)
        {
            Output = new TeeWriter(output ?? Console.Out);
            ReadAnswer = () => Answers.Count > 0 ? Answers.Dequeue() : "ok";
            previousServerSetting = Environment.GetEnvironmentVariable("DRATANIA_SERVER");
            if (server == null && string.IsNullOrEmpty(previousServerSetting)) { server = StandInServer.Start(); ownsServer = true; }
            Server = server;
            if (server != null) Environment.SetEnvironmentVariable("DRATANIA_SERVER", server.BaseUrl);
            if (storeFolder != null)
            {
                UseStore(storeFolder);
                PhoneDevice.PicturesFolder = Path.Combine(Path.GetFullPath(storeFolder), "Pictures");
            }
            NetWatch.Start();
        }

        /// <summary>A new empty folder for an isolated store (tests).</summary>
        public static string NewStoreFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dratania-store-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Points the BCL user isolated store (IsolatedStorageFile, and so IsolatedStorageSettings) at
        /// <paramref name="folder"/>: .NET keeps the store root in one cached field, filled once per process.</summary>
        static void UseStore(string folder)
        {
            var root = Path.Combine(Path.GetFullPath(folder), "IsolatedStorage");
            Directory.CreateDirectory(root);
            var helper = typeof(IsolatedStorageFile).Assembly.GetType("System.IO.IsolatedStorage.Helper");
            var field = helper?.GetField("s_userRootDirectory", BindingFlags.Static | BindingFlags.NonPublic)
                ?? throw new InvalidOperationException("Cannot point the isolated store at " + folder);
            field.SetValue(null, root);
        }

        /// <summary>Power on: creates App, raises Launching, opens the manifest's default page (or <paramref name="page"/>,
        /// as a Start screen tile does), runs until idle.</summary>
        public void Start(string page = null)
        {
            FreshProcessState();
            PhoneDevice.Reset();
            crashed = false;
            PhoneDevice.Current = this;
            clipboard = PhoneDevice.ClipboardText;
            pictures = Pictures();
            OnUiThread(() =>
            {
                var appType = typeof(dratania.App);
                Activator.CreateInstance(appType);
                PhoneDevice.Launch();
                PhoneDevice.Navigate(page ?? "/" + DefaultPage(appType.Assembly).TrimStart('/'));
            });
            RunUntilIdle();
        }

        /// <summary>The NavigationPage of the DefaultTask in the packaged WMAppManifest.xml.</summary>
        static string DefaultPage(Assembly app)
        {
            using var s = app.GetManifestResourceStream("Properties/WMAppManifest.xml")
                ?? throw new InvalidOperationException("No Properties/WMAppManifest.xml in " + app.GetName().Name);
            var task = XDocument.Load(s).Descendants().First(e => e.Name.LocalName == "DefaultTask");
            return (string)task.Attribute("NavigationPage");
        }

        /// <summary>A process start forgets all static state; in one process (tests, a restart), the app's own
        /// static fields are put back to their first values (re-running type initializers where there are some).</summary>
        static void FreshProcessState()
        {
            Thread.CurrentThread.CurrentCulture = startCulture;
            Thread.CurrentThread.CurrentUICulture = startUICulture;
            foreach (var t in typeof(dratania.App).Assembly.GetTypes())
            {
                if (t.IsGenericTypeDefinition || t.Name.Contains('<') || typeof(DependencyObject).IsAssignableFrom(t)) continue;
                var fields = t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsLiteral && !f.IsInitOnly && f.FieldType != typeof(DependencyProperty)).ToArray();
                if (fields.Length == 0) continue;
                if (t.TypeInitializer != null) t.TypeInitializer.Invoke(null, null);
                else foreach (var f in fields) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            }
        }

        // ------------------------------------------------------------------ running

        void OnUiThread(Action a)
        {
            AppWork.Mark();
            Deployment.Current.Dispatcher.BeginInvoke(a);
            Dispatcher.RunPending();
        }

        /// <summary>Runs queued work and due timers until nothing is queued, no request or picture download is
        /// under way, no other thread runs work the app started (a request body being written, a reply being read),
        /// no finished request still waits for its reply to reach the UI thread (at most 2 s), and nothing new came
        /// for a short settle time; false after Timeout.</summary>
        public bool RunUntilIdle()
        {
            var settle = TimeSpan.FromMilliseconds(150);
            var sw = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (sw.Elapsed < Timeout && !crashed)
            {
                // the queue was drained last time round, so work queued now came from another thread: a reply
                bool fromWorker = Dispatcher.HasPendingWork;
                if (RunQueued() > 0) { if (fromWorker) NetWatch.Replied(); quiet.Restart(); continue; }
                var next = Dispatcher.NextTimerDue;
                bool timerSoon = next != null && next.Value - DateTime.UtcNow < TimeSpan.FromMilliseconds(300);
                if (NetWatch.InFlight > 0 || NetWatch.AwaitingReply || Dispatcher.BackgroundWorkCount > 0 || ThreadPool.PendingWorkItemCount > 0 || AppWork.Threads > 0 || timerSoon)
                {
                    quiet.Restart();
                    Dispatcher.WaitForWork(TimeSpan.FromMilliseconds(10));
                    continue;
                }
                if (quiet.Elapsed >= settle) { ReportSideEffects(); return true; }
                Dispatcher.WaitForWork(settle - quiet.Elapsed > TimeSpan.Zero ? settle - quiet.Elapsed : TimeSpan.Zero);
            }
            ReportSideEffects();
            if (!crashed) Output.WriteLine("busy: the app did not settle within " + Timeout.TotalSeconds + " s");
            return false;
        }

        int RunQueued()
        {
            AppWork.Mark();
            try { return Dispatcher.RunPending(); }
            catch (Exception e) { Crash(e); return 1; }
        }

        /// <summary>An exception the app left unhandled on the UI thread ends the app, as on the phone.</summary>
        void Crash(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            var at = e.StackTrace?.Split('\n').FirstOrDefault(l => l.Contains("dratania") || l.Contains("CaldeVia"));
            if (at != null) Output.WriteLine("error: " + at.Trim());
            Output.WriteLine("exit: the app closed (unhandled " + e.GetType().Name + ": " + OneLine(e.Message) + ")");
            crashed = true;
        }

        /// <summary>Clipboard and saved pictures have no shell screen; they are printed when they change.</summary>
        void ReportSideEffects()
        {
            if (PhoneDevice.ClipboardText != clipboard) { clipboard = PhoneDevice.ClipboardText; Output.WriteLine("clipboard: " + OneLine(clipboard)); }
            var now = Pictures();
            foreach (var p in now.Except(pictures)) Output.WriteLine("saved picture: " + Path.GetFileName(p));
            pictures = now;
        }

        static string[] Pictures() => Directory.Exists(PhoneDevice.PicturesFolder) ? Directory.GetFiles(PhoneDevice.PicturesFolder) : new string[0];

        internal static string OneLine(string s) => (s ?? "").Replace("\r", "").Replace("\n", "\\n");

        // ------------------------------------------------------------------ IPhoneDevice

        public MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button)
        {
            Output.WriteLine("message: " + (string.IsNullOrEmpty(caption) ? "" : caption + ": ") + OneLine(text)
                + (button == MessageBoxButton.OKCancel ? "  [ok/cancel]" : "  [ok]"));
            string answer;
            while ((answer = ReadAnswer()?.Trim()) != null && !answer.Equals("ok", StringComparison.OrdinalIgnoreCase) && !answer.Equals("cancel", StringComparison.OrdinalIgnoreCase))
                Output.WriteLine("message: answer ok or cancel");
            bool cancel = button == MessageBoxButton.OKCancel && answer.Equals("cancel", StringComparison.OrdinalIgnoreCase);
            return cancel ? MessageBoxResult.Cancel : MessageBoxResult.OK;
        }

        public void ShowTask(string task, IDictionary<string, string> fields)
        {
            Output.WriteLine("task: " + task + string.Concat(fields.Where(f => !string.IsNullOrEmpty(f.Value)).Select(f => " " + f.Key + "=" + OneLine(f.Value))));
        }

        public void Dispose()
        {
            if (PhoneDevice.Current == this) PhoneDevice.Current = null;
            if (Server != null && Environment.GetEnvironmentVariable("DRATANIA_SERVER") == Server.BaseUrl)
                Environment.SetEnvironmentVariable("DRATANIA_SERVER", previousServerSetting);
            if (ownsServer) Server.Dispose();
        }
    }

    /// <summary>Counts the threads other than the UI thread that run work the app started: the UI thread's execution
    /// context carries a mark, which flows into every callback, task and work item queued from there.</summary>
    static class AppWork
    {
        static readonly object mark = new object();
        static readonly AsyncLocal<object> context = new AsyncLocal<object>(Changed);
        [ThreadStatic] static bool counted;
        static int threads;
        public static int Threads => Volatile.Read(ref threads);

        /// <summary>Marks the calling (UI) thread's context; the UI thread itself is not counted.</summary>
        public static void Mark()
        {
            if (counted) { counted = false; Interlocked.Decrement(ref threads); }
            context.Value = mark;
        }

        static void Changed(AsyncLocalValueChangedArgs<object> e)
        {
            if (!e.ThreadContextChanged || (e.CurrentValue != null) == counted) return;
            counted = e.CurrentValue != null;
            if (counted) Interlocked.Increment(ref threads); else Interlocked.Decrement(ref threads);
        }
    }

    /// <summary>Counts HTTP requests under way (the app's HttpWebRequests run on HttpClient, which reports
    /// each request's start and stop to its diagnostic listener), and the finished ones whose reply (read on a
    /// worker thread, then handed to the UI thread) has not yet been followed by UI-thread work.</summary>
    static class NetWatch
    {
        static int inFlight, started, unreplied;
        static long lastStop;
        public static int InFlight => Volatile.Read(ref inFlight);
        public static bool AwaitingReply => Volatile.Read(ref unreplied) > 0 && Environment.TickCount64 - Volatile.Read(ref lastStop) < 2000;

        /// <summary>A worker thread handed work to the UI thread: one reply arrived.</summary>
        public static void Replied()
        {
            int u;
            do u = Volatile.Read(ref unreplied); while (u > 0 && Interlocked.CompareExchange(ref unreplied, u - 1, u) != u);
        }

        public static void Start()
        {
            if (Interlocked.Exchange(ref started, 1) == 1) return;
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(l =>
            {
                if (l.Name == "HttpHandlerDiagnosticListener")
                    l.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref inFlight);
                        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                        {
                            Interlocked.Increment(ref unreplied);
                            Volatile.Write(ref lastStop, Environment.TickCount64);
                            Interlocked.Decrement(ref inFlight);
                        }
                    }), (name, a, b) => true);
            }));
        }

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) { this.next = next; }
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
