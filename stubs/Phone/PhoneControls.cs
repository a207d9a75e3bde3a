// Stand-in for the Windows Phone 7.1 runtime (Microsoft.Phone.Controls: page, frame, Pivot/Panorama) and the
// Silverlight for Windows Phone Toolkit types in the same namespace (ContextMenu, MenuItem, ListPicker,
// ToggleSwitch, PerformanceProgressBar, WrapPanel, GestureService/GestureListener, TiltEffect).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; }
    }

    public class PhoneApplicationPage : Page
    {
        public static readonly DependencyProperty ApplicationBarProperty = DependencyProperty.Register("ApplicationBar", typeof(IApplicationBar), typeof(PhoneApplicationPage), null);
        public PhoneApplicationPage() { }
        public IApplicationBar ApplicationBar { get => (IApplicationBar)GetValue(ApplicationBarProperty); set => SetValue(ApplicationBarProperty, value); }
        public SupportedPageOrientation SupportedOrientations { get; set; } = SupportedPageOrientation.Portrait;
        public PageOrientation Orientation { get; set; } = PageOrientation.PortraitUp;
        /// <summary>
        /// State can be read and written at any time in this stub, unlike the phone, which throws
        /// InvalidOperationException when a page's State is used outside the span from
        /// OnNavigatedTo to OnNavigatedFrom.
        /// </summary>
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnBackKeyPress(CancelEventArgs e) => BackKeyPress?.Invoke(this, e);
        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e) => OrientationChanged?.Invoke(this, e);
        internal void CallOnBackKeyPress(CancelEventArgs e) => OnBackKeyPress(e);
    }

    /// <summary>The root frame: shows one page at a time through its NavigationService.</summary>
    public class PhoneApplicationFrame : Frame
    {
        public PhoneApplicationFrame()
        {
            service = new NavigationService(this);
            Current = this;
            // the frame is the root of what the phone shows: elements under it are live (templates, Loaded)
            isLive = true;
            ApplyTemplate();
        }

        /// <summary>Host API: the last frame created (the app's RootFrame).</summary>
        public static PhoneApplicationFrame Current { get; private set; }

        /// <summary>
        /// The frame's Orientation is fixed at PortraitUp in this stub, unlike the phone frame,
        /// whose Orientation follows the device as it turns.
        /// </summary>
        public PageOrientation Orientation { get; } = PageOrientation.PortraitUp;
        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;
        public event EventHandler Obscured;
        public event EventHandler Unobscured;

        internal NavigationService NavigationService => service;

        /// <summary>While set, a new page is the frame's Content but not yet shown (it joins the shown tree after OnNavigatedTo, as on the phone).</summary>
        internal bool holdPresentation;

        internal override void PresentWithoutTemplate()
        {
            if (!holdPresentation) base.PresentWithoutTemplate();
        }

        /// <summary>The back key: the page's OnBackKeyPress may cancel it; otherwise go back, or report that the app closes.</summary>
        internal bool PressBack()
        {
            var e = new CancelEventArgs();
            BackKeyPress?.Invoke(this, e);
            if (!e.Cancel && service.CurrentPage is PhoneApplicationPage p) p.CallOnBackKeyPress(e);
            if (e.Cancel) return true;
            if (service.CanGoBack) { service.GoBack(); return true; }
            return false;
        }
    }

    /// <summary>A Pivot: its items are PivotItems; one is always selected when there are any.</summary>
    public class Pivot : Selector
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Pivot), new PropertyMetadata(null, FrameworkElement.AdoptLogicalChild));
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(Pivot), null);
        public static readonly DependencyProperty TitleTemplateProperty = DependencyProperty.Register("TitleTemplate", typeof(DataTemplate), typeof(Pivot), null);
        public Pivot() { }
        public object Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate TitleTemplate { get => (DataTemplate)GetValue(TitleTemplateProperty); set => SetValue(TitleTemplateProperty, value); }
        internal override bool SelectsFirst => true;
        protected override DependencyObject GetContainerForItemOverride() => new PivotItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is PivotItem;
        public event EventHandler<PivotItemEventArgs> LoadingPivotItem;
        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;
        public event EventHandler<PivotItemEventArgs> UnloadingPivotItem;
        public event EventHandler<PivotItemEventArgs> UnloadedPivotItem;
    }

    public class PivotItemEventArgs : EventArgs
    {
        public PivotItemEventArgs(PivotItem item) { Item = item; }
        public PivotItem Item { get; }
    }

    public class PivotItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(PivotItem), new PropertyMetadata(null, FrameworkElement.AdoptLogicalChild));
        public PivotItem() { }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    }

    public class Panorama : Selector
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Panorama), new PropertyMetadata(null, FrameworkElement.AdoptLogicalChild));
        public Panorama() { }
        public object Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        /// <summary>
        /// DefaultItem is only another name for SelectedItem in this stub, unlike the phone, where
        /// DefaultItem is its own property naming the item the panorama starts on.
        /// </summary>
        public object DefaultItem { get => SelectedItem; set => SelectedItem = value; }
        internal override bool SelectsFirst => true;
        protected override DependencyObject GetContainerForItemOverride() => new PanoramaItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is PanoramaItem;
    }

    public class PanoramaItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(PanoramaItem), new PropertyMetadata(null, FrameworkElement.AdoptLogicalChild));
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public Orientation Orientation { get; set; }
    }

    // ----------------------------------------------------------------- toolkit

    public class HeaderedItemsControl : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(HeaderedItemsControl), new PropertyMetadata(null, FrameworkElement.AdoptLogicalChild));
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(HeaderedItemsControl), null);
        public HeaderedItemsControl() { }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
    }

    public class MenuItem : HeaderedItemsControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(MenuItem), null);
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(MenuItem), null);
        public MenuItem() { }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event RoutedEventHandler Click;

        /// <summary>Clicks the item and closes its menu.</summary>
        protected virtual void OnClick()
        {
            var menu = Parent as ContextMenu ?? ItemsControlFromItemContainer(this) as ContextMenu;
            if (menu != null) menu.IsOpen = false;
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }

        internal void PerformClick() { if (IsEnabled) OnClick(); }
    }

    public abstract class MenuBase : ItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride() => new MenuItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is MenuItem;
    }

    /// <summary>A context menu; opened by Hold on its owner (ContextMenuService.ContextMenu).</summary>
    public class ContextMenu : MenuBase
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(ContextMenu), new PropertyMetadata(false, (d, e) => ((ContextMenu)d).OnIsOpenChanged((bool)e.NewValue)));
        internal static readonly List<ContextMenu> open = new List<ContextMenu>();
        public ContextMenu() { }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public bool IsZoomEnabled { get; set; } = true;
        public bool IsFadeEnabled { get; set; } = true;
        public double VerticalOffset { get; set; }
        public DependencyObject Owner { get; internal set; }
        public event RoutedEventHandler Opened;
        public event RoutedEventHandler Closed;

        /// <summary>Host API: the menus open now.</summary>
        public static IList<ContextMenu> OpenMenus => open.ToArray();

        void OnIsOpenChanged(bool isOpen)
        {
            if (isOpen)
            {
                foreach (var m in open.ToArray()) if (m != this) m.IsOpen = false;
                open.Add(this);
                if (!this.isLive) GoLive();
                Opened?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            }
            else
            {
                open.Remove(this);
                Closed?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }

    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), new PropertyMetadata(null, OnContextMenuChanged));

        public static ContextMenu GetContextMenu(DependencyObject element) => (ContextMenu)element.GetValue(ContextMenuProperty);
        public static void SetContextMenu(DependencyObject element, ContextMenu value) => element.SetValue(ContextMenuProperty, value);

        static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = d as UIElement;
            if (e.OldValue is ContextMenu old) { old.Owner = null; (d as FrameworkElement)?.Release(old); }
            if (e.NewValue is ContextMenu menu)
            {
                menu.Owner = d;
                (d as FrameworkElement)?.Adopt(menu);   // the menu sees its owner's DataContext
                if (owner != null && !(bool)owner.GetValue(HookedProperty))
                {
                    owner.SetValue(HookedProperty, true);
                    owner.Hold += (s, args) => { var m = GetContextMenu(owner); if (m != null) { m.IsOpen = true; args.Handled = true; } };
                }
            }
        }

        static readonly DependencyProperty HookedProperty = DependencyProperty.RegisterAttached("ContextMenuHoldHooked", typeof(bool), typeof(ContextMenuService), null);
    }

    public class PerformanceProgressBar : ProgressBar
    {
        public PerformanceProgressBar() { }
    }

    public enum ListPickerMode { Normal, Expanded, Full }

    /// <summary>A picker over its items; one is always selected when there are any.</summary>
    public class ListPicker : Selector
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ListPicker), new PropertyMetadata(null, FrameworkElement.AdoptLogicalChild));
        public static readonly DependencyProperty FullModeItemTemplateProperty = DependencyProperty.Register("FullModeItemTemplate", typeof(DataTemplate), typeof(ListPicker), null);
        public ListPicker() { }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object FullModeHeader { get; set; }
        public DataTemplate FullModeItemTemplate { get => (DataTemplate)GetValue(FullModeItemTemplateProperty); set => SetValue(FullModeItemTemplateProperty, value); }
        public ListPickerMode ListPickerMode { get; internal set; }
        public int ItemCountThreshold { get; set; } = 5;
        internal override bool SelectsFirst => true;
        internal override bool SelectsFirstWhileParsing => true;
        protected override DependencyObject GetContainerForItemOverride() => new ListPickerItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is ListPickerItem;
    }

    public class ListPickerItem : ContentControl
    {
        public ListPickerItem() { }
        public bool IsSelected { get; set; }
    }

    public class ToggleSwitch : ContentControl
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleSwitch), new PropertyMetadata(false, (d, e) => ((ToggleSwitch)d).OnIsCheckedChanged((bool?)e.NewValue)));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ToggleSwitch), new PropertyMetadata(null, FrameworkElement.AdoptLogicalChild));
        public static readonly DependencyProperty SwitchForegroundProperty = DependencyProperty.Register("SwitchForeground", typeof(Brush), typeof(ToggleSwitch), null);
        public ToggleSwitch() { }
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public Brush SwitchForeground { get => (Brush)GetValue(SwitchForegroundProperty); set => SetValue(SwitchForegroundProperty, value); }
        public DataTemplate HeaderTemplate { get; set; }
        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;
        public event EventHandler<RoutedEventArgs> Indeterminate;
        public event EventHandler<RoutedEventArgs> Click;

        void OnIsCheckedChanged(bool? v)
        {
            var e = new RoutedEventArgs { OriginalSource = this };
            if (v == true) Checked?.Invoke(this, e);
            else if (v == false) Unchecked?.Invoke(this, e);
            else Indeterminate?.Invoke(this, e);
        }

        /// <summary>A tap flips the switch.</summary>
        internal void Toggle()
        {
            IsChecked = !(IsChecked ?? false);
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    /// <summary>
    /// This panel defines no measure or arrange step of its own, so Orientation, ItemWidth and
    /// ItemHeight only hold values. The toolkit panel uses them to wrap its children into rows or
    /// columns.
    /// </summary>
    public class WrapPanel : Panel
    {
        public Orientation Orientation { get; set; } = Orientation.Horizontal;
        public double ItemWidth { get; set; } = double.NaN;
        public double ItemHeight { get; set; } = double.NaN;
    }

    /// <summary>
    /// This class only stores the two attached values and does nothing with them, so a pressed
    /// element does not tilt, unlike the toolkit, which animates a tilt while the element is
    /// touched.
    /// </summary>
    public static class TiltEffect
    {
        public static readonly DependencyProperty IsTiltEnabledProperty = DependencyProperty.RegisterAttached("IsTiltEnabled", typeof(bool), typeof(TiltEffect), null);
        public static readonly DependencyProperty SuppressTiltProperty = DependencyProperty.RegisterAttached("SuppressTilt", typeof(bool), typeof(TiltEffect), null);
        public static bool GetIsTiltEnabled(DependencyObject source) => (bool)source.GetValue(IsTiltEnabledProperty);
        public static void SetIsTiltEnabled(DependencyObject source, bool value) => source.SetValue(IsTiltEnabledProperty, value);
        public static bool GetSuppressTilt(DependencyObject source) => (bool)source.GetValue(SuppressTiltProperty);
        public static void SetSuppressTilt(DependencyObject source, bool value) => source.SetValue(SuppressTiltProperty, value);
    }

    public static class GestureService
    {
        public static readonly DependencyProperty GestureListenerProperty = DependencyProperty.RegisterAttached("GestureListener", typeof(GestureListener), typeof(GestureService), null);

        /// <summary>The element's listener, created on first use.</summary>
        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            var l = obj.GetValue(GestureListenerProperty) as GestureListener;
            if (l == null) { l = new GestureListener(); obj.SetValue(GestureListenerProperty, l); }
            return l;
        }

        public static void SetGestureListener(DependencyObject obj, GestureListener value) => obj.SetValue(GestureListenerProperty, value);

        internal static GestureListener Peek(DependencyObject obj) => obj.GetValue(GestureListenerProperty) as GestureListener;
    }

    public class GestureListener : DependencyObject
    {
        public GestureListener() { }
        public event EventHandler<GestureEventArgs> GestureBegin;
        public event EventHandler<GestureEventArgs> GestureCompleted;
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<GestureEventArgs> Hold;
        public event EventHandler<DragStartedGestureEventArgs> DragStarted;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<DragCompletedGestureEventArgs> DragCompleted;
        public event EventHandler<FlickGestureEventArgs> Flick;
        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;
        public event EventHandler<PinchGestureEventArgs> PinchDelta;
        public event EventHandler<PinchGestureEventArgs> PinchCompleted;

        internal void RaiseTap(object sender, GestureEventArgs e) { GestureBegin?.Invoke(sender, e); Tap?.Invoke(sender, e); GestureCompleted?.Invoke(sender, e); }
        internal void RaiseDoubleTap(object sender, GestureEventArgs e) => DoubleTap?.Invoke(sender, e);
        internal void RaiseHold(object sender, GestureEventArgs e) => Hold?.Invoke(sender, e);
        /// <summary>
        /// A drag arrives here as one burst: DragStarted, a single DragDelta carrying the whole
        /// change, then DragCompleted with zero velocity and no Direction set. The toolkit instead
        /// raises DragDelta repeatedly as the finger moves and reports the real velocity when it
        /// lifts.
        /// </summary>
        internal void RaiseDrag(object sender, double dx, double dy)
        {
            DragStarted?.Invoke(sender, new DragStartedGestureEventArgs { OriginalSource = sender });
            DragDelta?.Invoke(sender, new DragDeltaGestureEventArgs { HorizontalChange = dx, VerticalChange = dy, OriginalSource = sender });
            DragCompleted?.Invoke(sender, new DragCompletedGestureEventArgs { HorizontalChange = dx, VerticalChange = dy, OriginalSource = sender });
        }
        /// <summary>
        /// A pinch arrives here as one burst: PinchStarted with Distance and Angle left at zero,
        /// then one PinchDelta and a PinchCompleted that both carry the final ratio. The toolkit
        /// instead raises PinchDelta repeatedly while the fingers move.
        /// </summary>
        internal void RaisePinch(object sender, double ratio)
        {
            PinchStarted?.Invoke(sender, new PinchStartedGestureEventArgs { OriginalSource = sender });
            PinchDelta?.Invoke(sender, new PinchGestureEventArgs { DistanceRatio = ratio, OriginalSource = sender });
            PinchCompleted?.Invoke(sender, new PinchGestureEventArgs { DistanceRatio = ratio, OriginalSource = sender });
        }
    }

    /// <summary>The toolkit's gesture arguments (not System.Windows.Input.GestureEventArgs).</summary>
    public class GestureEventArgs : EventArgs
    {
        public GestureEventArgs() { }
        public bool Handled { get; set; }
        public object OriginalSource { get; internal set; }
        internal Point position;
        /// <summary>
        /// relativeTo is ignored in this stub, and the single stored position is returned, unlike
        /// the toolkit, which gives the touch point relative to the element passed.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) => position;
    }

    public class DragStartedGestureEventArgs : GestureEventArgs { public Orientation Direction { get; internal set; } }
    public class DragDeltaGestureEventArgs : GestureEventArgs
    {
        public double HorizontalChange { get; internal set; }
        public double VerticalChange { get; internal set; }
        public Orientation Direction { get; internal set; }
    }
    public class DragCompletedGestureEventArgs : GestureEventArgs
    {
        public double HorizontalChange { get; internal set; }
        public double VerticalChange { get; internal set; }
        public double HorizontalVelocity { get; internal set; }
        public double VerticalVelocity { get; internal set; }
    }
    public class FlickGestureEventArgs : GestureEventArgs
    {
        public double HorizontalVelocity { get; internal set; }
        public double VerticalVelocity { get; internal set; }
        public double Angle { get; internal set; }
        public Orientation Direction { get; internal set; }
    }
    public class PinchStartedGestureEventArgs : GestureEventArgs
    {
        public double Distance { get; internal set; }
        public double Angle { get; internal set; }
        /// <summary>
        /// The touch index is ignored in this stub, so both fingers of a pinch report the same
        /// point, unlike the toolkit, which gives each touch point on its own.
        /// </summary>
        public Point GetPosition(UIElement relativeTo, int index) => position;
    }
    public class PinchGestureEventArgs : GestureEventArgs
    {
        public double DistanceRatio { get; internal set; } = 1;
        public double TotalAngleDelta { get; internal set; }
        public Point GetPosition(UIElement relativeTo, int index) => position;
    }
}
