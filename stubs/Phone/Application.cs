// Stand-in for the Windows Phone 7.1 / Silverlight runtime (System.Windows.Application, MessageBox, Clipboard,
// packaged resources). Message boxes and the clipboard go through Microsoft.Phone.PhoneDevice (the host).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Resources;

namespace System.Windows
{
    public class Application
    {
        static Application current;
        UIElement rootVisual;

        public Application()
        {
            current = this;
        }

        public static Application Current => current;

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        /// <summary>The application's lifetime objects (PhoneApplicationService from App.xaml).</summary>
        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public UIElement RootVisual
        {
            get => rootVisual;
            set
            {
                rootVisual = value;
                if (value != null && !value.isLive) value.GoLive();
            }
        }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public event EventHandler Startup;
        public event EventHandler Exit;

        /// <summary>Raises UnhandledException; true when a handler marked it handled.</summary>
        internal static bool ReportUnhandled(Exception ex)
        {
            var app = current;
            if (app?.UnhandledException == null) return false;
            var e = new ApplicationUnhandledExceptionEventArgs(ex, false);
            app.UnhandledException(app, e);
            return e.Handled;
        }

        internal static object FindAppResource(object key)
        {
            if (current != null && current.Resources.TryGet(key, out var v)) return v;
            return Markup.ThemeResources.Find(key);
        }

        /// <summary>Builds the element tree of the embedded .xaml named by <paramref name="resourceLocator"/> onto <paramref name="component"/>.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlReaderCore.LoadComponent(component, resourceLocator);
        }

        /// <summary>Opens a packaged file: "/asm;component/path" or a path in the application assembly. Null when absent.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var s = OpenResource(uriResource, null);
            return s == null ? null : new StreamResourceInfo(s, null);
        }

        /// <summary>The assembly of the running App class (or the entry assembly when no App exists).</summary>
        internal static Assembly AppAssembly => current?.GetType().Assembly ?? Assembly.GetEntryAssembly();

        internal static Stream OpenResource(Uri uri, Assembly relativeTo)
        {
            if (uri == null) return null;
            var (asm, path) = ResolveResource(uri, relativeTo);
            if (asm == null) return null;
            // Only embedded manifest resources are searched in this stub, whereas the phone's
            // GetResourceStream also opens files packaged as content.
            var s = asm.GetManifestResourceStream(path);
            if (s != null) return s;
            // resource names are matched case-insensitively, as the phone's package lookup is
            foreach (var n in asm.GetManifestResourceNames())
                if (string.Equals(n, path, StringComparison.OrdinalIgnoreCase)) return asm.GetManifestResourceStream(n);
            return null;
        }

        internal static (Assembly, string) ResolveResource(Uri uri, Assembly relativeTo)
        {
            string s = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
            int q = s.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) s = s.Substring(0, q);
            s = Uri.UnescapeDataString(s).Replace('\\', '/');
            int c = s.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (c >= 0)
            {
                string asmName = s.Substring(0, c).TrimStart('/');
                return (FindAssembly(asmName), s.Substring(c + ";component/".Length));
            }
            return (relativeTo ?? AppAssembly, s.TrimStart('/'));
        }

        internal static Assembly FindAssembly(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                if (string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase)) return a;
            try { return Assembly.Load(new AssemblyName(name)); } catch { return null; }
        }
    }

    public sealed class SilverlightHost
    {
        public Content Content { get; } = new Content();
    }

    public sealed class Content
    {
        /// <summary>
        /// These sizes are fixed at 480 by 800 with a scale factor of 100 in this stub; on a real
        /// phone, Silverlight's Content reports the screen the app is running on.
        /// </summary>
        public double ActualWidth => 480;
        public double ActualHeight => 800;
        public double ScaleFactor => 100;
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        /// <summary>Shows the text through the host, which answers it.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
            => Microsoft.Phone.PhoneDevice.Current.ShowMessageBox(messageBoxText, caption, button);
    }

    public static class Clipboard
    {
        public static void SetText(string text) => Microsoft.Phone.PhoneDevice.ClipboardText = text;
        public static string GetText() => Microsoft.Phone.PhoneDevice.ClipboardText ?? "";
        public static bool ContainsText() => !string.IsNullOrEmpty(Microsoft.Phone.PhoneDevice.ClipboardText);
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; ContentType = contentType; }
        public Stream Stream { get; private set; }
        public string ContentType { get; private set; }
    }
}
