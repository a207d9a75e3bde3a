// Stand-in for the Windows Phone 7.1 device itself: the one small interface the host implements (message boxes,
// launchers and choosers), plus the host's entry points (lifetime events, back key, position, photo choice,
// input gestures). Not part of the phone API; only the host (stubs/PhoneHost, tests) calls these.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace Microsoft.Phone
{
    /// <summary>What the host answers for the phone's screen and shell.</summary>
    public interface IPhoneDevice
    {
        /// <summary>A message box: show text and caption; return OK or (for OKCancel) Cancel.</summary>
        MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button);

        /// <summary>A launcher or chooser is shown: "WebBrowser", "SmsCompose", "EmailCompose", "ShareLink", "Tile",
        /// "PhotoChooser", "CameraCapture"... with its fields. A chooser waits for PhoneDevice.CompleteChooser.</summary>
        void ShowTask(string task, IDictionary<string, string> fields);
    }

    /// <summary>The device slot and the host's entry points.</summary>
    public static class PhoneDevice
    {
        sealed class Quiet : IPhoneDevice
        {
            public MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button) => MessageBoxResult.OK;
            public void ShowTask(string task, IDictionary<string, string> fields) { }
        }

        static IPhoneDevice current = new Quiet();

        /// <summary>The host's device; without one, message boxes answer OK and tasks show nothing.</summary>
        public static IPhoneDevice Current { get => current; set => current = value ?? new Quiet(); }

        /// <summary>What Clipboard.SetText put there.</summary>
        public static string ClipboardText { get; set; }

        /// <summary>Where MediaLibrary.SavePicture writes.</summary>
        public static string PicturesFolder { get; set; } = Path.Combine(Path.GetTempPath(), "phone-pictures");

        /// <summary>DeviceExtendedProperties answers.</summary>
        public static IDictionary<string, object> Properties { get; } = new Dictionary<string, object>
        {
            ["DeviceName"] = "StandInPhone",
            ["DeviceManufacturer"] = "StandIn",
            ["DeviceFirmwareVersion"] = "7.10",
            ["DeviceHardwareVersion"] = "1.0",
            ["DeviceTotalMemory"] = 512L * 1024 * 1024,
            ["DeviceUniqueId"] = new byte[20],
        };

        /// <summary>The network type NetworkInterface reports.</summary>
        public static NetworkInterfaceType NetworkType { get; set; } = NetworkInterfaceType.Wireless80211;

        /// <summary>The last position given, or null.</summary>
        public static System.Device.Location.GeoCoordinate Position { get; private set; }

        /// <summary>Set when the back key left the first page (the app closed); the host stops then.</summary>
        public static bool ExitRequested { get; private set; }

        // ---------------------------------------------------------------- lifetime

        /// <summary>Raises PhoneApplicationService.Launching (after the host created App).</summary>
        public static void Launch() { ExitRequested = false; PhoneApplicationService.Current.RaiseLaunching(); }
        /// <summary>The app goes to the background: the page's OnNavigatedFrom (to "app://external/"), Deactivated, and the
        /// settings are saved (the phone saves IsolatedStorageSettings itself then).</summary>
        public static void Deactivate()
        {
            var page = PhoneApplicationFrame.Current?.NavigationService.CurrentPage;
            page?.CallNavigatedFrom(new System.Windows.Navigation.NavigationEventArgs(null, new Uri("app://external/"), System.Windows.Navigation.NavigationMode.New));
            PhoneApplicationService.Current.RaiseDeactivated();
            System.IO.IsolatedStorage.IsolatedStorageSettings.SaveIfLoaded();
        }

        /// <summary>The app comes back: Activated, then the page's OnNavigatedTo (mode Back).</summary>
        public static void Activate(bool instancePreserved)
        {
            PhoneApplicationService.Current.RaiseActivated(instancePreserved);
            var ns = PhoneApplicationFrame.Current?.NavigationService;
            ns?.CurrentPage?.CallNavigatedTo(new System.Windows.Navigation.NavigationEventArgs(ns.CurrentPage, ns.Source, System.Windows.Navigation.NavigationMode.Back));
        }

        /// <summary>The app closes: Closing, the settings are saved, ExitRequested is set.</summary>
        public static void Close()
        {
            PhoneApplicationService.Current.RaiseClosing();
            System.IO.IsolatedStorage.IsolatedStorageSettings.SaveIfLoaded();
            ExitRequested = true;
        }

        /// <summary>Navigates the app's frame (PhoneApplicationFrame.Current) to a page URI such as "/MainPage.xaml".</summary>
        public static void Navigate(string uri) => PhoneApplicationFrame.Current.Navigate(new Uri(uri, UriKind.RelativeOrAbsolute));

        /// <summary>The page the frame shows, or null.</summary>
        public static PhoneApplicationPage CurrentPage => PhoneApplicationFrame.Current?.Content as PhoneApplicationPage;

        /// <summary>The back key: closes an open menu/popup first; then the page may cancel (OnBackKeyPress);
        /// else the frame goes back; on the first page the app closes (Closing, ExitRequested).</summary>
        public static void PressBack()
        {
            foreach (var m in ContextMenu.open.ToArray()) { m.IsOpen = false; return; }
            var frame = PhoneApplicationFrame.Current;
            if (frame == null || !frame.PressBack()) Close();
        }

        /// <summary>Forgets everything static between runs (tests): queued work, open menus, settings copy, frame, service.</summary>
        public static void Reset()
        {
            System.Windows.Threading.Dispatcher.Reset();
            ContextMenu.open.Clear();
            Popup.open.Clear();
            System.IO.IsolatedStorage.IsolatedStorageSettings.ResetForRestart();
            System.Device.Location.GeoCoordinateWatcher.started.Clear();
            PhoneApplicationService.Forget();
            pendingChooser = null;
            FocusManager.focused = null;
            ShellTile.ResetTiles();
            Position = null;
            ExitRequested = false;
        }

        // ---------------------------------------------------------------- sensors and choosers

        /// <summary>The position every started GeoCoordinateWatcher reports (PositionChanged on the UI thread).</summary>
        public static void SetPosition(double latitude, double longitude)
        {
            Position = new System.Device.Location.GeoCoordinate(latitude, longitude);
            foreach (var w in System.Device.Location.GeoCoordinateWatcher.started.ToArray()) w.Report(latitude, longitude);
        }

        static object pendingChooser;

        /// <summary>True while a photo chooser / camera waits for CompleteChooser.</summary>
        public static bool ChooserPending => pendingChooser != null;

        internal static void OpenPhotoChooser(object task, string kind, bool camera)
        {
            pendingChooser = task;
            Current.ShowTask(kind, new Dictionary<string, string> { ["ShowCamera"] = camera ? "true" : "false" });
        }

        /// <summary>Completes the waiting chooser with the file at <paramref name="path"/> (null: cancelled); Completed is queued.</summary>
        public static void CompleteChooser(string path)
        {
            var task = pendingChooser;
            pendingChooser = null;
            if (task == null) return;
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (task is PhotoChooserTask p) p.Complete(path);
                else if (task is CameraCaptureTask c) c.Complete(path);
            });
        }

        internal static PhotoResult PhotoResultFor(string path)
        {
            if (string.IsNullOrEmpty(path)) return new PhotoResult(TaskResult.Cancel);
            return new PhotoResult(TaskResult.OK) { ChosenPhoto = new MemoryStream(File.ReadAllBytes(path)), OriginalFileName = Path.GetFullPath(path) };
        }
    }

    /// <summary>Touch and keys on elements, as the host plays them.</summary>
    public static class PhoneInput
    {
        /// <summary>A tap: Tap on the element (bubbling), the toolkit GestureListener.Tap of it and its parents,
        /// then the nearest button/hyperlink click, toggle, list item selection or menu item click.</summary>
        public static void Tap(UIElement element)
        {
            var e = new System.Windows.Input.GestureEventArgs { OriginalSource = element };
            element.RaiseTap(e);
            // On a list row the finger lands on its content (innermost first child), so the item template's GestureListener hears it.
            UIElement from = element;
            if (element is ListBoxItem) while (from.treeChildren.Count > 0) from = from.treeChildren[0];
            var ge = new Microsoft.Phone.Controls.GestureEventArgs { OriginalSource = from };
            for (DependencyObject d = from; d != null && !ge.Handled; d = (d as FrameworkElement)?.Parent)
                GestureService.Peek(d)?.RaiseTap(d, ge);
            for (DependencyObject d = element; d != null; d = (d as FrameworkElement)?.Parent)
            {
                if (d is Control c && !c.IsEnabled) return;
                switch (d)
                {
                    case ButtonBase b: b.PerformClick(); return;
                    case MenuItem mi: mi.PerformClick(); return;
                    case ToggleSwitch ts: ts.Toggle(); return;
                    case ListBoxItem lbi: lbi.IsSelected = true; return;
                    case ListPickerItem lpi:
                        if (ItemsControl.ItemsControlFromItemContainer(lpi) is ListPicker lp) lp.SelectedIndex = lp.ItemContainerGenerator.IndexFromContainer(lpi);
                        return;
                    case Control ctl: ctl.CallOnTap(e); break;
                }
            }
        }

        /// <summary>A hold on the element's first innermost child (as a finger on a list row lands on its content):
        /// Hold bubbles from there (an attached ContextMenu on the way opens) and GestureListener.Hold.</summary>
        public static void Hold(UIElement element)
        {
            while (element.treeChildren.Count > 0) element = element.treeChildren[0];
            var e = new System.Windows.Input.GestureEventArgs { OriginalSource = element };
            element.RaiseHold(e);
            var ge = new Microsoft.Phone.Controls.GestureEventArgs { OriginalSource = element };
            for (DependencyObject d = element; d != null && !ge.Handled; d = (d as FrameworkElement)?.Parent)
                GestureService.Peek(d)?.RaiseHold(d, ge);
        }

        public static void DoubleTap(UIElement element)
        {
            element.RaiseDoubleTap(new System.Windows.Input.GestureEventArgs { OriginalSource = element });
            var ge = new Microsoft.Phone.Controls.GestureEventArgs { OriginalSource = element };
            for (DependencyObject d = element; d != null && !ge.Handled; d = (d as FrameworkElement)?.Parent)
                GestureService.Peek(d)?.RaiseDoubleTap(d, ge);
        }

        /// <summary>Clicks an application bar button or menu item.</summary>
        public static void Click(ApplicationBarMenuItem item) => item.PerformClick();

        /// <summary>Clicks a hyperlink inside rich text.</summary>
        public static void Click(System.Windows.Documents.Hyperlink link) => link.RaiseClick();

        /// <summary>Focuses the box and sets its text (TextChanged follows), as typing does.</summary>
        public static void Type(Control box, string text)
        {
            box.Focus();
            if (box is TextBox tb)
            {
                if (tb.MaxLength > 0 && text.Length > tb.MaxLength) text = text.Substring(0, tb.MaxLength);
                tb.Text = text;
                tb.SelectionStart = text.Length;
            }
            else if (box is PasswordBox pb) pb.Password = text;
        }

        /// <summary>A key press on the element: the control's OnKeyDown, then KeyDown bubbling.</summary>
        public static void Key(UIElement element, Key key)
        {
            var e = new KeyEventArgs { Key = key, OriginalSource = element };
            (element as Control)?.CallOnKeyDown(e);
            element.RaiseKeyDown(e);
            element.RaiseKeyUp(new KeyEventArgs { Key = key, OriginalSource = element });
        }

        /// <summary>A drag on a toolkit GestureListener (DragStarted/Delta/Completed) or a pinch (PinchStarted/Delta/Completed).</summary>
        public static void Drag(UIElement element, double dx, double dy) { var on = Listening(element); GestureService.GetGestureListener(on).RaiseDrag(on, dx, dy); }
        public static void Pinch(UIElement element, double ratio) { var on = Listening(element); GestureService.GetGestureListener(on).RaisePinch(on, ratio); }

        /// <summary>Where a gesture on the element is heard: the element, else its nearest parent with a GestureListener.</summary>
        static DependencyObject Listening(UIElement element)
        {
            DependencyObject d = element;
            while (d != null && GestureService.Peek(d) == null) d = (d as FrameworkElement)?.Parent;
            return d ?? element;
        }

        /// <summary>A vertical drag by <paramref name="dy"/> on the element: ManipulationStarted, MouseMove, ManipulationDelta,
        /// ManipulationCompleted (the element's overrides and events).</summary>
        public static void Manipulate(UIElement element, double dy)
        {
            element.RaiseManipulationStarted(new ManipulationStartedEventArgs { ManipulationOrigin = new Point(0, 0), ManipulationContainer = element, OriginalSource = element });
            element.RaiseMouseMove(new MouseEventArgs { position = new Point(0, dy), OriginalSource = element });
            element.RaiseManipulationDelta(new ManipulationDeltaEventArgs
            {
                CumulativeManipulation = new ManipulationDelta { Translation = new Point(0, dy) },
                DeltaManipulation = new ManipulationDelta { Translation = new Point(0, dy) },
                ManipulationContainer = element, OriginalSource = element
            });
            element.RaiseManipulationCompleted(new ManipulationCompletedEventArgs { TotalManipulation = new ManipulationDelta { Translation = new Point(0, dy) }, ManipulationContainer = element, OriginalSource = element });
        }

        /// <summary>The list drag past its top or bottom edge: the ScrollViewer template part's first child goes to
        /// "CompressionTop"/"CompressionBottom" (VerticalCompression group), the list is dragged 200 px, then the state
        /// returns to "NoVerticalCompression".</summary>
        public static void Pull(Control list, bool top)
        {
            list.ApplyTemplate();
            var sv = FindScrollViewer(list);
            if (sv != null) VisualStateManager.GoToState(sv, top ? "CompressionTop" : "CompressionBottom", false);
            Manipulate(list, top ? 200 : -200);
            if (sv != null) VisualStateManager.GoToState(sv, "NoVerticalCompression", false);
        }

        static ScrollViewer FindScrollViewer(UIElement root)
        {
            foreach (var c in root.treeChildren)
            {
                if (c is ScrollViewer sv) return sv;
                var f = FindScrollViewer(c);
                if (f != null) return f;
            }
            return null;
        }
    }
}
