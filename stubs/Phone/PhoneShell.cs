// Stand-in for the Windows Phone 7.1 runtime (Microsoft.Phone.Shell, Tasks, Info, Net.NetworkInformation):
// the application bar, lifetime service, tiles, system tray, launchers/choosers shown through the host,
// device properties and network type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Phone;

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode { Default, Minimized }
    public enum IdleDetectionMode { Enabled, Disabled }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        double Opacity { get; set; }
        bool IsMenuEnabled { get; set; }
        Color BackgroundColor { get; set; }
        Color ForegroundColor { get; set; }
        ApplicationBarMode Mode { get; set; }
        double DefaultSize { get; }
        double MiniSize { get; }
        IList Buttons { get; }
        IList MenuItems { get; }
        event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;
    }

    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }
        string Text { get; set; }
        event EventHandler Click;
    }

    public interface IApplicationBarIconButton : IApplicationBarMenuItem
    {
        Uri IconUri { get; set; }
    }

    public sealed class ApplicationBarStateChangedEventArgs : EventArgs
    {
        public ApplicationBarStateChangedEventArgs(bool isMenuVisible) { IsMenuVisible = isMenuVisible; }
        public bool IsMenuVisible { get; }
    }

    [ContentProperty("Buttons")]
    public sealed class ApplicationBar : IApplicationBar
    {
        public ApplicationBar() { }
        public bool IsVisible { get; set; } = true;
        public double Opacity { get; set; } = 1;
        public bool IsMenuEnabled { get; set; } = true;
        public Color BackgroundColor { get; set; }
        public Color ForegroundColor { get; set; }
        public ApplicationBarMode Mode { get; set; }
        public double DefaultSize => 72;
        public double MiniSize => 30;
        public IList Buttons { get; } = new ArrayList();
        public IList MenuItems { get; } = new ArrayList();
        public event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { }
        public ApplicationBarMenuItem(string text) { Text = text; }
        public bool IsEnabled { get; set; } = true;
        public string Text { get; set; }
        public event EventHandler Click;
        /// <summary>Clicks the item when it is enabled (raised by the host).</summary>
        internal void PerformClick() { if (IsEnabled) Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem, IApplicationBarIconButton
    {
        public ApplicationBarIconButton() { }
        public ApplicationBarIconButton(Uri iconUri) { IconUri = iconUri; }
        public Uri IconUri { get; set; }
    }

    public sealed class LaunchingEventArgs : EventArgs { }
    public sealed class ActivatedEventArgs : EventArgs
    {
        public ActivatedEventArgs(bool preserved) { IsApplicationInstancePreserved = preserved; }
        public bool IsApplicationInstancePreserved { get; }
    }
    public sealed class DeactivatedEventArgs : EventArgs { public DeactivationReason Reason { get; internal set; } }
    public sealed class ClosingEventArgs : EventArgs { }
    public enum DeactivationReason { UserAction, ResourcesUnavailable, ApplicationAction, PowerSavingModeOn }

    /// <summary>The application's lifetime object (declared in App.xaml); its State survives page changes.</summary>
    public class PhoneApplicationService
    {
        static PhoneApplicationService current;

        public PhoneApplicationService() { current = this; }

        public static PhoneApplicationService Current => current ??= new PhoneApplicationService();

        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }
        public StartupMode StartupMode { get; internal set; } = StartupMode.Launch;

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void RaiseActivated(bool preserved) { StartupMode = StartupMode.Activate; Activated?.Invoke(this, new ActivatedEventArgs(preserved)); }
        /// <summary>
        /// No Reason is set here, so handlers see the enum's first value, UserAction, unlike the
        /// phone, which reports why the app was deactivated.
        /// </summary>
        internal void RaiseDeactivated() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
        internal static void Forget() => current = null;
    }

    public enum StartupMode { Launch, Activate }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public StandardTileData() { }
        public Uri BackgroundImage { get; set; }
        public int? Count { get; set; }
        public string BackTitle { get; set; }
        public Uri BackBackgroundImage { get; set; }
        public string BackContent { get; set; }
    }

    /// <summary>Pinned tiles, saved in the user isolated store ("__ShellTiles") so they outlive a restart; the host lists
    /// them (ActiveTiles, Data) and opens one by navigating to its NavigationUri. The application tile is always first.</summary>
    public sealed class ShellTile
    {
        const string FileName = "__ShellTiles";
        static List<ShellTile> tiles;

        ShellTile(Uri uri, ShellTileData data) { NavigationUri = uri; Data = data; }

        public Uri NavigationUri { get; }
        /// <summary>Host API: what the tile shows.</summary>
        public ShellTileData Data { get; private set; }
        public static IEnumerable<ShellTile> ActiveTiles => Tiles.ToArray();

        static List<ShellTile> Tiles
        {
            get
            {
                if (tiles != null) return tiles;
                tiles = new List<ShellTile> { new ShellTile(new Uri("/", UriKind.Relative), new StandardTileData()) };
                using var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
                if (store.FileExists(FileName))
                {
                    using var r = new StreamReader(store.OpenFile(FileName, FileMode.Open, FileAccess.Read));
                    string line;
                    while ((line = r.ReadLine()) != null)
                    {
                        var f = line.Split('\t');
                        if (f.Length < 3) continue;
                        tiles.Add(new ShellTile(new Uri(f[0], UriKind.RelativeOrAbsolute), new StandardTileData
                        {
                            Title = f[1].Length == 0 ? null : f[1],
                            BackgroundImage = f[2].Length == 0 ? null : new Uri(f[2], UriKind.RelativeOrAbsolute),
                        }));
                    }
                }
                return tiles;
            }
        }

        static void Save()
        {
            using var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
            using var w = new StreamWriter(store.OpenFile(FileName, FileMode.Create, FileAccess.Write));
            // Only the URI, the title and the front background image are written, so Count and the
            // back-side values are lost once ResetTiles makes the list be read again. The phone
            // keeps all of a tile's data.
            foreach (var t in Tiles.Skip(1))
                w.WriteLine(t.NavigationUri.OriginalString + "\t" + t.Data?.Title + "\t" + (t.Data as StandardTileData)?.BackgroundImage?.OriginalString);
        }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            if (Tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
                throw new InvalidOperationException("Tiles can only be created once per URI.");
            Tiles.Add(new ShellTile(navigationUri, initialData));
            Save();
            PhoneDevice.Current.ShowTask("Tile", new Dictionary<string, string> { ["Uri"] = navigationUri.OriginalString, ["Title"] = initialData?.Title });
        }

        /// <summary>
        /// Update replaces Data as a whole in this stub. On the phone, only the properties set in
        /// the new data change the tile, and null ones keep their old values.
        /// </summary>
        public void Update(ShellTileData data) { Data = data; if (Tiles.IndexOf(this) > 0) Save(); }
        public void Delete() { if (Tiles.IndexOf(this) > 0) { Tiles.Remove(this); Save(); } }

        /// <summary>Forgets the in-memory list; the next use reads the store again (a restart).</summary>
        internal static void ResetTiles() => tiles = null;
    }

    public sealed class SystemTray : DependencyObject
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));
        public static readonly DependencyProperty ForegroundColorProperty = DependencyProperty.RegisterAttached("ForegroundColor", typeof(Color), typeof(SystemTray), null);
        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.RegisterAttached("BackgroundColor", typeof(Color), typeof(SystemTray), null);
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.RegisterAttached("Opacity", typeof(double), typeof(SystemTray), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ProgressIndicatorProperty = DependencyProperty.RegisterAttached("ProgressIndicator", typeof(ProgressIndicator), typeof(SystemTray), null);
        public static bool GetIsVisible(DependencyObject element) => (bool)element.GetValue(IsVisibleProperty);
        public static void SetIsVisible(DependencyObject element, bool isVisible) => element.SetValue(IsVisibleProperty, isVisible);
        public static Color GetForegroundColor(DependencyObject element) => (Color)element.GetValue(ForegroundColorProperty);
        public static void SetForegroundColor(DependencyObject element, Color color) => element.SetValue(ForegroundColorProperty, color);
        public static Color GetBackgroundColor(DependencyObject element) => (Color)element.GetValue(BackgroundColorProperty);
        public static void SetBackgroundColor(DependencyObject element, Color color) => element.SetValue(BackgroundColorProperty, color);
        public static double GetOpacity(DependencyObject element) => (double)element.GetValue(OpacityProperty);
        public static void SetOpacity(DependencyObject element, double opacity) => element.SetValue(OpacityProperty, opacity);
        public static ProgressIndicator GetProgressIndicator(DependencyObject element) => (ProgressIndicator)element.GetValue(ProgressIndicatorProperty);
        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator value) => element.SetValue(ProgressIndicatorProperty, value);
    }

    public sealed class ProgressIndicator : DependencyObject
    {
        public bool IsVisible { get; set; }
        public bool IsIndeterminate { get; set; }
        public string Text { get; set; }
        public double Value { get; set; }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public TaskEventArgs() { }
        public TaskEventArgs(TaskResult taskResult) { TaskResult = taskResult; }
        public TaskResult TaskResult { get; set; }
        public Exception Error { get; set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public PhotoResult() { }
        public PhotoResult(TaskResult taskResult) : base(taskResult) { }
        public Stream ChosenPhoto { get; internal set; }
        public string OriginalFileName { get; internal set; }
    }

    /// <summary>A chooser: Show() tells the host, which later completes it (PhoneDevice.CompleteChooser).</summary>
    public abstract class ChooserBase<TTaskEventArgs> where TTaskEventArgs : TaskEventArgs
    {
        public event EventHandler<TTaskEventArgs> Completed;
        public virtual void Show() { }
        internal void RaiseCompleted(TTaskEventArgs e) => Completed?.Invoke(this, e);
    }

    public sealed class PhotoChooserTask : ChooserBase<PhotoResult>
    {
        public PhotoChooserTask() { }
        public bool ShowCamera { get; set; }
        /// <summary>
        /// PixelWidth and PixelHeight are never passed to the host in Show, so the chosen photo is
        /// not cropped to that size, unlike the phone, where nonzero values make the chooser crop
        /// the photo.
        /// </summary>
        public int PixelWidth { get; set; }
        public int PixelHeight { get; set; }
        public override void Show() => PhoneDevice.OpenPhotoChooser(this, "PhotoChooser", ShowCamera);
        internal void Complete(string path) => RaiseCompleted(PhoneDevice.PhotoResultFor(path));
    }

    public sealed class CameraCaptureTask : ChooserBase<PhotoResult>
    {
        public CameraCaptureTask() { }
        public override void Show() => PhoneDevice.OpenPhotoChooser(this, "CameraCapture", true);
        internal void Complete(string path) => RaiseCompleted(PhoneDevice.PhotoResultFor(path));
    }

    public sealed class WebBrowserTask
    {
        public WebBrowserTask() { }
        public Uri Uri { get; set; }
        public string URL { get => Uri?.OriginalString; set => Uri = value == null ? null : new Uri(value, UriKind.RelativeOrAbsolute); }
        public void Show() => PhoneDevice.Current.ShowTask("WebBrowser", new Dictionary<string, string> { ["Uri"] = Uri?.OriginalString });
    }

    public sealed class SmsComposeTask
    {
        public SmsComposeTask() { }
        public string To { get; set; }
        public string Body { get; set; }
        public void Show() => PhoneDevice.Current.ShowTask("SmsCompose", new Dictionary<string, string> { ["To"] = To, ["Body"] = Body });
    }

    public sealed class EmailComposeTask
    {
        public EmailComposeTask() { }
        public string To { get; set; }
        public string Cc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() => PhoneDevice.Current.ShowTask("EmailCompose", new Dictionary<string, string> { ["To"] = To, ["Cc"] = Cc, ["Subject"] = Subject, ["Body"] = Body });
    }

    public sealed class ShareLinkTask
    {
        public ShareLinkTask() { }
        public string Title { get; set; }
        public Uri LinkUri { get; set; }
        public string Message { get; set; }
        public void Show() => PhoneDevice.Current.ShowTask("ShareLink", new Dictionary<string, string> { ["Title"] = Title, ["LinkUri"] = LinkUri?.OriginalString, ["Message"] = Message });
    }

    public sealed class ShareStatusTask
    {
        public string Status { get; set; }
        public void Show() => PhoneDevice.Current.ShowTask("ShareStatus", new Dictionary<string, string> { ["Status"] = Status });
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show() => PhoneDevice.Current.ShowTask("MarketplaceReview", new Dictionary<string, string>());
    }

    public sealed class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public void Show() => PhoneDevice.Current.ShowTask("MarketplaceDetail", new Dictionary<string, string> { ["ContentIdentifier"] = ContentIdentifier });
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>Answers from PhoneDevice.Properties (DeviceName, DeviceManufacturer, DeviceUniqueId...).</summary>
        public static object GetValue(string propertyName)
        {
            if (TryGetValue(propertyName, out var v)) return v;
            throw new ArgumentOutOfRangeException(nameof(propertyName), "Unknown device property " + propertyName);
        }

        public static bool TryGetValue(string propertyName, out object propertyValue) => PhoneDevice.Properties.TryGetValue(propertyName, out propertyValue);
    }

    public static class DeviceStatus
    {
        public static string DeviceName => (string)DeviceExtendedProperties.GetValue("DeviceName");
        public static string DeviceManufacturer => (string)DeviceExtendedProperties.GetValue("DeviceManufacturer");
        /// <summary>
        /// This is a fixed 512 MiB in this stub, unlike the phone, which reports the device's own
        /// memory size.
        /// </summary>
        public static long DeviceTotalMemory => 512L * 1024 * 1024;
        /// <summary>
        /// Both usage values read the managed heap through GC.GetTotalMemory(false), so the peak
        /// here always equals the current value. On the phone, these values cover the app's process
        /// and track a real peak.
        /// </summary>
        public static long ApplicationCurrentMemoryUsage => GC.GetTotalMemory(false);
        public static long ApplicationPeakMemoryUsage => GC.GetTotalMemory(false);
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None = 71, Ethernet = 6, Wireless80211 = 71 + 1, MobileBroadbandGsm = 145, MobileBroadbandCdma = 146
    }

    public class NetworkInterface
    {
        protected NetworkInterface() { }
        /// <summary>The type the host names (PhoneDevice.NetworkType); Wireless80211 unless set.</summary>
        public static NetworkInterfaceType NetworkInterfaceType => PhoneDevice.NetworkType;
        public static bool GetIsNetworkAvailable() => PhoneDevice.NetworkType != NetworkInterfaceType.None;
    }

    public static class DeviceNetworkInformation
    {
        public static bool IsNetworkAvailable => PhoneDevice.NetworkType != NetworkInterfaceType.None;
        public static bool IsWiFiEnabled => PhoneDevice.NetworkType == NetworkInterfaceType.Wireless80211;
        /// <summary>
        /// These two are fixed in this stub, unlike the phone, where they follow the user's
        /// cellular data and roaming settings.
        /// </summary>
        public static bool IsCellularDataEnabled => true;
        public static bool IsCellularDataRoamingEnabled => false;
        public static string CellularMobileOperator => "Stand-in";
    }
}
