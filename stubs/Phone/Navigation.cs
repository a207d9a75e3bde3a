// Stand-in for the Windows Phone 7.1 navigation stack (System.Windows.Navigation): the frame's service maps
// "/Pages/X.xaml?a=b" to the class named by that packaged file's x:Class, keeps the back stack of live pages,
// and raises Navigating (cancellable), OnNavigatedFrom, Navigated and OnNavigatedTo on the UI thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
    public delegate void NavigationStoppedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        internal NavigationEventArgs(object content, Uri uri, NavigationMode mode) : this(content, uri) { NavigationMode = mode; }
        public object Content { get; }
        public Uri Uri { get; }
        public NavigationMode NavigationMode { get; }
        /// <summary>
        /// Always true here, whereas on the phone it is false when the navigation comes from or
        /// goes to outside the app.
        /// </summary>
        public bool IsNavigationInitiator => true;
    }

    public sealed class NavigatingCancelEventArgs : CancelEventArgs
    {
        internal NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }
        public Uri Uri { get; }
        public NavigationMode NavigationMode { get; }
        /// <summary>
        /// Always true in this stub, while on the phone some navigations, such as backing out of
        /// the app, cannot be cancelled.
        /// </summary>
        public bool IsCancelable => true;
        public bool IsNavigationInitiator => true;
    }

    public sealed class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception ex) { Uri = uri; Exception = ex; }
        public Uri Uri { get; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> query) { QueryString = query; }
        public IDictionary<string, string> QueryString { get; }
    }

    public sealed class JournalEntry : DependencyObject
    {
        internal JournalEntry(Uri source, Page page) { Source = source; Page = page; }
        public Uri Source { get; set; }
        internal Page Page;
    }

    public sealed class NavigationService
    {
        readonly PhoneApplicationFrame frame;
        readonly List<JournalEntry> back = new List<JournalEntry>();   // oldest first
        Page currentPage;

        internal NavigationService(PhoneApplicationFrame frame) { this.frame = frame; }

        public Uri Source { get; private set; }
        public Uri CurrentSource => Source;
        public bool CanGoBack => back.Count > 0;
        public bool CanGoForward => false;
        /// <summary>Most recent entry first, as on the phone.</summary>
        public IEnumerable<JournalEntry> BackStack => back.AsEnumerable().Reverse().ToList();
        internal Page CurrentPage => currentPage;

        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>Queues the navigation on the UI thread (as the phone does) and returns true.</summary>
        public bool Navigate(Uri source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            Threading.Dispatcher.UIDispatcher.BeginInvoke(() => NavigateNow(source));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("Cannot go back: the back stack is empty.");
            Threading.Dispatcher.UIDispatcher.BeginInvoke(GoBackNow);
        }

        public void GoForward() => throw new InvalidOperationException("No forward navigation on the phone.");
        /// <summary>
        /// Does nothing here, so a navigation already queued by Navigate or GoBack still happens,
        /// whereas the phone's StopLoading cancels a pending one.
        /// </summary>
        public void StopLoading() { }

        public JournalEntry RemoveBackEntry()
        {
            if (back.Count == 0) return null;
            var e = back[back.Count - 1];
            back.RemoveAt(back.Count - 1);
            return e;
        }

        bool Cancelled(Uri uri, NavigationMode mode)
        {
            var args = new NavigatingCancelEventArgs(uri, mode);
            currentPage?.CallNavigatingFrom(args);
            if (!args.Cancel) frame.RaiseNavigating(args);
            if (!args.Cancel) Navigating?.Invoke(frame, args);
            return args.Cancel;
        }

        void NavigateNow(Uri uri)
        {
            if (Cancelled(uri, NavigationMode.New)) return;
            Page page;
            try
            {
                var type = PageTypes.Resolve(uri);
                page = (Page)Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                var inner = ex is System.Reflection.TargetInvocationException tie && tie.InnerException != null ? tie.InnerException : ex;
                var fe = new NavigationFailedEventArgs(uri, inner);
                frame.RaiseNavigationFailed(fe);
                NavigationFailed?.Invoke(frame, fe);
                if (!fe.Handled && !Application.ReportUnhandled(inner)) throw new InvalidOperationException("Navigation to " + uri + " failed: " + inner.Message, inner);
                return;
            }
            page.NavigationService = this;
            page.NavigationContext = new NavigationContext(ParseQuery(uri));
            var old = currentPage;
            if (old != null) back.Add(new JournalEntry(Source, old));
            Show(page, uri, NavigationMode.New, old);
        }

        void GoBackNow()
        {
            if (back.Count == 0) return;
            var entry = back[back.Count - 1];
            if (Cancelled(entry.Source, NavigationMode.Back)) return;
            back.RemoveAt(back.Count - 1);
            Show(entry.Page, entry.Source, NavigationMode.Back, currentPage);
        }

        void Show(Page page, Uri uri, NavigationMode mode, Page old)
        {
            var args = new NavigationEventArgs(page, uri, mode);
            old?.CallNavigatedFrom(args);
            currentPage = page;
            Source = uri;
            // the page becomes the frame's Content at once, but joins the shown tree (templates, the Pivot's first
            // selection, Loaded) only after Navigated and OnNavigatedTo, as on the phone
            frame.holdPresentation = true;
            try
            {
                frame.Content = page;
                frame.RaiseNavigated(args);
                Navigated?.Invoke(frame, args);
                page.CallNavigatedTo(args);
            }
            finally
            {
                frame.holdPresentation = false;
                frame.PresentWithoutTemplate();
            }
        }

        internal static IDictionary<string, string> ParseQuery(Uri uri)
        {
            var d = new Dictionary<string, string>();
            string s = uri.OriginalString;
            int q = s.IndexOf('?');
            if (q < 0) return d;
            foreach (var pair in s.Substring(q + 1).Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string k = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                string v = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                d[k] = v;
            }
            return d;
        }
    }

    /// <summary>"/Pages/X.xaml" → the type named by the x:Class of that packaged .xaml.</summary>
    internal static class PageTypes
    {
        static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        internal static Type Resolve(Uri uri)
        {
            var (asm, path) = Application.ResolveResource(uri, null);
            if (asm == null) throw new InvalidOperationException("No assembly for " + uri);
            string key = asm.GetName().Name + ";" + path;
            lock (cache) if (cache.TryGetValue(key, out var t)) return t;
            using var s = Application.OpenResource(uri, null) ?? throw new InvalidOperationException("No page " + path + " in " + asm.GetName().Name);
            string cls = Markup.XamlReaderCore.ReadClassName(s) ?? throw new InvalidOperationException(path + " names no x:Class");
            var type = asm.GetType(cls) ?? Markup.XamlReaderCore.FindType(cls) ?? throw new InvalidOperationException("No class " + cls + " for " + path);
            lock (cache) cache[key] = type;
            return type;
        }
    }
}
