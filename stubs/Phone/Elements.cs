// Stand-in for the Windows Phone 7.1 / Silverlight runtime (System.Windows elements): the element tree
// (parent/children, DataContext inheritance, Loaded), styles, resources, templates and visual states.
// Nothing is drawn or laid out (TransformToVisual knows only render transforms and centring).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Numerics;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace System.Windows
{
    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);
        public static readonly DependencyProperty RenderTransformOriginProperty = DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), null);
        public static readonly DependencyProperty ProjectionProperty = DependencyProperty.Register("Projection", typeof(Projection), typeof(UIElement), null);
        public static readonly DependencyProperty ClipProperty = DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), null);
        public static readonly DependencyProperty CacheModeProperty = DependencyProperty.Register("CacheMode", typeof(CacheMode), typeof(UIElement), null);
        public static readonly RoutedEvent ManipulationCompletedEvent = new RoutedEvent("ManipulationCompleted");
        public static readonly RoutedEvent TapEvent = new RoutedEvent("Tap");

        internal DependencyObject treeParent;
        internal readonly List<UIElement> treeChildren = new List<UIElement>();
        internal bool isLive;

        public Visibility Visibility { get => (Visibility)GetValue(VisibilityProperty); set => SetValue(VisibilityProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public bool IsHitTestVisible { get => (bool)GetValue(IsHitTestVisibleProperty); set => SetValue(IsHitTestVisibleProperty, value); }
        public Transform RenderTransform { get => (Transform)GetValue(RenderTransformProperty); set => SetValue(RenderTransformProperty, value); }
        public Point RenderTransformOrigin { get => (Point)GetValue(RenderTransformOriginProperty); set => SetValue(RenderTransformOriginProperty, value); }
        public Projection Projection { get => (Projection)GetValue(ProjectionProperty); set => SetValue(ProjectionProperty, value); }
        public Geometry Clip { get => (Geometry)GetValue(ClipProperty); set => SetValue(ClipProperty, value); }
        public CacheMode CacheMode { get => (CacheMode)GetValue(CacheModeProperty); set => SetValue(CacheModeProperty, value); }
        /// <summary>Nothing is laid out, so only heights are measured: the set Height; else what the children come to
        /// (a vertical StackPanel adds them up, any other element takes the tallest); collapsed elements and popups none.</summary>
        public Size DesiredSize => new Size(0, MeasuredHeight());

        internal double MeasuredHeight()
        {
            if (Visibility == Visibility.Collapsed || this is System.Windows.Controls.Primitives.Popup) return 0;
            if (this is FrameworkElement fe && !double.IsNaN(fe.Height)) return fe.Height;
            bool stack = this is StackPanel sp && sp.Orientation == Orientation.Vertical;
            double height = 0;
            foreach (var c in treeChildren) height = stack ? height + c.MeasuredHeight() : Math.Max(height, c.MeasuredHeight());
            return height;
        }
        /// <summary>
        /// In this stub this is always an empty size. Silverlight gives the size the element was
        /// last arranged to.
        /// </summary>
        public Size RenderSize => default;

        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<GestureEventArgs> Hold;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        readonly List<(RoutedEvent, Delegate)> routedHandlers = new List<(RoutedEvent, Delegate)>();

        /// <summary>
        /// handledEventsToo is ignored here. Of the stored handlers, only
        /// ManipulationCompletedEvent ones are ever called, by RaiseManipulationCompleted, and they
        /// run even when the event is already handled. In Silverlight, handlers for any routed
        /// event are reached, and they see handled events only when handledEventsToo is true.
        /// </summary>
        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo) => routedHandlers.Add((routedEvent, handler));
        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler) => routedHandlers.Remove((routedEvent, handler));

        /// <summary>Maps this element's points into <paramref name="visual"/>'s (the root's when null).</summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            Matrix3x2.Invert(visual?.ToRoot() ?? Matrix3x2.Identity, out var back);
            return new MatrixTransform { matrix = ToRoot() * back };
        }

        /// <summary>From this element to the root: each element is moved by its RenderTransform, then placed in its parent.
        /// No layout runs, so only centring is placed: at minus half the element's own size (the parent's half cancels
        /// between siblings); the own size is the set size, or an unstretched Image's picture size.</summary>
        Matrix3x2 ToRoot()
        {
            var m = Matrix3x2.Identity;
            for (var e = this; e != null; e = e.treeParent as UIElement)
            {
                m *= e.RenderTransform?.Value ?? Matrix3x2.Identity;
                if (!(e is FrameworkElement fe)) continue;
                var picture = (fe as Image)?.Stretch == Stretch.None ? ((Image)fe).Source as System.Windows.Media.Imaging.BitmapSource : null;
                double w = !double.IsNaN(fe.Width) ? fe.Width : picture?.PixelWidth ?? 0, h = !double.IsNaN(fe.Height) ? fe.Height : picture?.PixelHeight ?? 0;
                m *= Matrix3x2.CreateTranslation(fe.HorizontalAlignment == HorizontalAlignment.Center ? (float)(-w / 2) : 0, fe.VerticalAlignment == VerticalAlignment.Center ? (float)(-h / 2) : 0);
            }
            return m;
        }

        /// <summary>
        /// In this stub, UpdateLayout, InvalidateMeasure, InvalidateArrange, Measure and Arrange do
        /// nothing. Silverlight measures and arranges the element tree with them and fills
        /// DesiredSize and RenderSize from that pass.
        /// </summary>
        public void UpdateLayout() { }
        public void InvalidateMeasure() { }
        public void InvalidateArrange() { }
        public void Measure(Size availableSize) { }
        public void Arrange(Rect finalRect) { }
        /// <summary>
        /// This stub always reports success and records no capture. Silverlight returns false when
        /// capture cannot be taken, and while capture holds it routes mouse events to the capturing
        /// element.
        /// </summary>
        public bool CaptureMouse() => true;
        public void ReleaseMouseCapture() { }

        // ---- raising input (called by Microsoft.Phone.PhoneInput for the host); events bubble to the parents ----
        internal void RaiseTap(GestureEventArgs e) { for (var el = this; el != null && !e.Handled; el = el.treeParent as UIElement) el.Tap?.Invoke(el, e); }
        internal void RaiseDoubleTap(GestureEventArgs e) { for (var el = this; el != null && !e.Handled; el = el.treeParent as UIElement) el.DoubleTap?.Invoke(el, e); }
        internal void RaiseHold(GestureEventArgs e) { for (var el = this; el != null && !e.Handled; el = el.treeParent as UIElement) el.Hold?.Invoke(el, e); }
        internal void RaiseKeyDown(KeyEventArgs e) { for (var el = this; el != null && !e.Handled; el = el.treeParent as UIElement) el.KeyDown?.Invoke(el, e); }
        internal void RaiseKeyUp(KeyEventArgs e) { for (var el = this; el != null && !e.Handled; el = el.treeParent as UIElement) el.KeyUp?.Invoke(el, e); }
        /// <summary>
        /// In this stub, GotFocus and LostFocus reach only this element. In Silverlight they are
        /// routed events that bubble up to the parents.
        /// </summary>
        internal void RaiseGotFocus(RoutedEventArgs e) => GotFocus?.Invoke(this, e);
        internal void RaiseLostFocus(RoutedEventArgs e) => LostFocus?.Invoke(this, e);
        // mouse and manipulation events bubble from the touched element to its parents, as Silverlight's routed events do
        internal void RaiseMouseMove(MouseEventArgs e) { for (var el = this; el != null; el = el.treeParent as UIElement) { el.OnMouseMoveCore(e); el.MouseMove?.Invoke(el, e); } }
        /// <summary>
        /// These manipulation loops ignore Handled and always run up to the root. In Silverlight, a
        /// manipulation event marked handled no longer reaches ordinary handlers further up.
        /// </summary>
        internal void RaiseManipulationStarted(ManipulationStartedEventArgs e) { for (var el = this; el != null; el = el.treeParent as UIElement) { el.OnManipulationStartedCore(e); el.ManipulationStarted?.Invoke(el, e); } }
        internal void RaiseManipulationDelta(ManipulationDeltaEventArgs e) { for (var el = this; el != null; el = el.treeParent as UIElement) { el.OnManipulationDeltaCore(e); el.ManipulationDelta?.Invoke(el, e); } }
        internal void RaiseManipulationCompleted(ManipulationCompletedEventArgs e)
        {
            for (var el = this; el != null; el = el.treeParent as UIElement)
            {
                el.OnManipulationCompletedCore(e);
                el.ManipulationCompleted?.Invoke(el, e);
                foreach (var (ev, h) in el.routedHandlers.ToArray())
                    if (ev == ManipulationCompletedEvent) h.DynamicInvoke(el, e);
            }
        }
        internal virtual void OnMouseMoveCore(MouseEventArgs e) { }
        internal virtual void OnManipulationStartedCore(ManipulationStartedEventArgs e) { }
        internal virtual void OnManipulationDeltaCore(ManipulationDeltaEventArgs e) { }
        internal virtual void OnManipulationCompletedCore(ManipulationCompletedEventArgs e) { }

        // ---- the element tree ----
        internal override DependencyObject InheritanceParent => treeParent;

        internal void AddTreeChild(UIElement child) => InsertTreeChild(treeChildren.Count, child);

        internal void InsertTreeChild(int index, UIElement child)
        {
            if (child == null) return;
            if (child.treeParent is UIElement old) old.RemoveTreeChild(child);
            child.treeParent = this;
            treeChildren.Insert(Math.Min(index, treeChildren.Count), child);
            child.OnTreeParentChanged();
        }

        internal void RemoveTreeChild(UIElement child)
        {
            if (child == null || !treeChildren.Remove(child)) return;
            child.treeParent = null;
            child.OnTreeParentChanged();
        }

        internal void ClearTreeChildren()
        {
            foreach (var c in treeChildren.ToArray()) RemoveTreeChild(c);
        }

        internal void OnTreeParentChanged()
        {
            InheritedContextChanged();
            bool live = (treeParent as UIElement)?.isLive ?? false;
            if (live && !isLive) GoLive();
            else if (!live && isLive) GoDead();
        }

        /// <summary>Marks this subtree as shown: templates are applied, then Loaded is queued for each element.</summary>
        internal void GoLive()
        {
            isLive = true;
            (this as FrameworkElement)?.ApplyImplicitStyle();
            (this as Control)?.ApplyTemplate();
            OnGoingLive();
            if (this is FrameworkElement fe) Dispatcher.BeginInvoke(() => { if (fe.isLive) fe.RaiseLoaded(); });
            foreach (var c in treeChildren.ToArray()) if (!c.isLive) c.GoLive();
        }

        internal void GoDead()
        {
            isLive = false;
            foreach (var c in treeChildren.ToArray()) c.GoDead();
            if (this is FrameworkElement fe) Dispatcher.BeginInvoke(() => { if (!fe.isLive) fe.RaiseUnloaded(); });
        }

        internal virtual void OnGoingLive() { }

        /// <summary>The inherited DataContext may have changed: re-evaluate bindings here and below.</summary>
        internal void InheritedContextChanged()
        {
            if (this is FrameworkElement fe && fe.HasLocalValue(FrameworkElement.DataContextProperty)) { fe.RefreshDataContextOnly(); return; }
            RefreshDataContextBindings();
            foreach (var c in treeChildren.ToArray()) c.InheritedContextChanged();
            OnInheritedContextChangedExtra();
        }

        internal virtual void OnInheritedContextChangedExtra() { }
    }

    public abstract class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata((d, e) => ((FrameworkElement)d).ApplyStyle((Style)e.NewValue)));
        public static readonly DependencyProperty FlowDirectionProperty = DependencyProperty.Register("FlowDirection", typeof(FlowDirection), typeof(FrameworkElement), null);

        static FrameworkElement() { DataContextProperty.Inherits = true; }

        internal Dictionary<string, object> nameScope;
        internal DependencyObject logicalParent;
        internal DependencyObject templatedParent;
        internal FrameworkElement scopeRoot;
        ResourceDictionary resources;
        internal ResourceDictionary resourcesOrNull => resources;

        public object DataContext { get => GetValue(DataContextProperty); set => SetValue(DataContextProperty, value); }
        public object Tag { get => GetValue(TagProperty); set => SetValue(TagProperty, value); }
        public string Name { get => (string)GetValue(NameProperty); set => SetValue(NameProperty, value); }
        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public double Height { get => (double)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
        public double MinWidth { get => (double)GetValue(MinWidthProperty); set => SetValue(MinWidthProperty, value); }
        public double MinHeight { get => (double)GetValue(MinHeightProperty); set => SetValue(MinHeightProperty, value); }
        public double MaxWidth { get => (double)GetValue(MaxWidthProperty); set => SetValue(MaxWidthProperty, value); }
        public double MaxHeight { get => (double)GetValue(MaxHeightProperty); set => SetValue(MaxHeightProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public HorizontalAlignment HorizontalAlignment { get => (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); set => SetValue(HorizontalAlignmentProperty, value); }
        public VerticalAlignment VerticalAlignment { get => (VerticalAlignment)GetValue(VerticalAlignmentProperty); set => SetValue(VerticalAlignmentProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public FlowDirection FlowDirection { get => (FlowDirection)GetValue(FlowDirectionProperty); set => SetValue(FlowDirectionProperty, value); }
        /// <summary>No layout runs, so the actual size is the set size (or 0).</summary>
        public double ActualWidth => double.IsNaN(Width) ? 0 : Width;
        public double ActualHeight => double.IsNaN(Height) ? 0 : Height;
        public Cursor Cursor { get; set; }

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set => resources = value;
        }

        /// <summary>Change callback of a property holding an element shown by the owner outside its children (a Pivot
        /// item's Header, a Pivot's Title): the element sees the owner's DataContext.</summary>
        internal static void AdoptLogicalChild(DependencyObject owner, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is FrameworkElement o) ((FrameworkElement)owner).Release(o);
            if (e.NewValue is FrameworkElement n) ((FrameworkElement)owner).Adopt(n);
        }

        /// <summary>Elements this one owns outside the element tree (headers, menus, items before they are shown);
        /// they get its DataContext changes.</summary>
        List<FrameworkElement> adopted;

        internal void Adopt(FrameworkElement child)
        {
            if (child.treeParent != null) return;
            child.logicalParent = this;
            (adopted ??= new List<FrameworkElement>()).Add(child);
            child.InheritedContextChanged();
        }

        internal void Release(FrameworkElement child)
        {
            if (child.logicalParent != this) return;
            child.logicalParent = null;
            adopted?.Remove(child);
            child.InheritedContextChanged();
        }

        internal override void OnInheritedContextChangedExtra()
        {
            if (adopted == null) return;
            foreach (var c in adopted.ToArray())
                if (c.treeParent == null && c.logicalParent == this) c.InheritedContextChanged();
                else adopted.Remove(c);
        }

        /// <summary>The logical parent (the tree parent, or the owner of a menu/popup).</summary>
        public DependencyObject Parent => treeParent ?? logicalParent;

        internal override DependencyObject InheritanceParent => treeParent ?? logicalParent;

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event EventHandler LayoutUpdated;
        internal void RaiseLayoutUpdated() => LayoutUpdated?.Invoke(this, EventArgs.Empty);
        public event SizeChangedEventHandler SizeChanged;
        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        internal void RaiseUnloaded() => Unloaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });

        public virtual void OnApplyTemplate() { }

        /// <summary>Looks the name up in the namescope this element belongs to (the XAML root it was loaded with).</summary>
        public object FindName(string name)
        {
            for (DependencyObject d = this; d != null; d = (d as FrameworkElement)?.Parent)
            {
                if (!(d is FrameworkElement fe)) break;
                var scope = fe.nameScope != null ? fe : fe.scopeRoot;
                if (scope?.nameScope != null) return scope.nameScope.TryGetValue(name, out var v) ? v : null;
            }
            return null;
        }

        internal void RegisterNameInScope(string name, object element)
        {
            nameScope ??= new Dictionary<string, object>();
            nameScope[name] = element;
        }

        public void SetBinding(DependencyProperty dp, Data.Binding binding) => Data.BindingExpression.Attach(this, dp, binding);

        internal override void OnEffectiveValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            if (dp == DataContextProperty)
            {
                RefreshDataContextBindingsExceptDataContext();
                foreach (var c in treeChildren.ToArray()) c.InheritedContextChanged();
                OnInheritedContextChangedExtra();
            }
        }

        internal void RefreshDataContextOnly()
        {
            // this element's own DataContext binding (if any) reads the parent's DataContext
            if (bindings != null && bindings.TryGetValue(DataContextProperty, out var be)) be.OnDataContextChanged();
        }

        void RefreshDataContextBindingsExceptDataContext()
        {
            var dcBinding = bindings != null && bindings.TryGetValue(DataContextProperty, out var b) ? b : null;
            if (dcBinding != null) bindings.Remove(DataContextProperty);
            try { RefreshDataContextBindings(); }
            finally { if (dcBinding != null) bindings[DataContextProperty] = dcBinding; }
        }

        internal Style appliedStyle;
        internal void ApplyStyle(Style style)
        {
            styleValues?.Clear();
            appliedStyle = style;
            if (style == null) return;
            // The style's TargetType is not checked against this element here. Silverlight rejects
            // a style whose TargetType the element does not derive from.
            foreach (var s in style.AllSetters(GetType()))
                if (s.Property != null) SetStyleValue(s.Property, s.GetValueFor(this));
        }

        /// <summary>A Style keyed by this element's type in the resources above it (or the application's) applies when none is set.</summary>
        internal void ApplyImplicitStyle()
        {
            if (appliedStyle != null || HasLocalValue(StyleProperty)) return;
            if (TryFindResource(GetType()) is Style s) ApplyStyle(s);
        }

        /// <summary>Looks a resource key up from this element upward, then in the application.</summary>
        internal object TryFindResource(object key)
        {
            for (DependencyObject d = this; d != null; d = (d as FrameworkElement)?.Parent)
                if (d is FrameworkElement fe && fe.resources != null && fe.resources.TryGet(key, out var v)) return v;
            return Application.FindAppResource(key);
        }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);
    public sealed class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; internal set; }
        public Size PreviousSize { get; internal set; }
    }

    public abstract class SetterBase { public bool IsSealed => false; }

    public sealed class Setter : SetterBase
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
        internal string PropertyName;

        /// <summary>Templates are shared; every other value is used as is.</summary>
        internal object GetValueFor(FrameworkElement target) => Value;
    }

    public sealed class SetterBaseCollection : Collection<SetterBase> { }

    [ContentProperty("Setters")]
    public sealed class Style : DependencyObject
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public SetterBaseCollection Setters { get; } = new SetterBaseCollection();
        /// <summary>
        /// In this stub IsSealed is always false and Seal does nothing, so a style's setters can
        /// still be changed after it is applied. Silverlight seals a style once it is in use and
        /// then refuses changes to it.
        /// </summary>
        public bool IsSealed => false;
        public void Seal() { }

        internal IEnumerable<Setter> AllSetters(Type fallbackTarget)
        {
            var chain = new List<Style>();
            for (var s = this; s != null; s = s.BasedOn) chain.Insert(0, s);
            foreach (var s in chain)
                foreach (var sb in s.Setters)
                    if (sb is Setter setter)
                    {
                        if (setter.Property == null && setter.PropertyName != null)
                            setter.Property = Markup.XamlReaderCore.ResolveSetterProperty(s.TargetType ?? fallbackTarget, setter.PropertyName);
                        yield return setter;
                    }
        }
    }

    /// <summary>x:Key → value, with merged dictionaries and a XAML Source.</summary>
    public class ResourceDictionary : DependencyObject, IDictionary<object, object>, IDictionary
    {
        readonly Dictionary<object, object> items = new Dictionary<object, object>();
        Uri source;

        public ResourceDictionary() { }

        public Collection<ResourceDictionary> MergedDictionaries { get; } = new Collection<ResourceDictionary>();

        public Uri Source
        {
            get => source;
            set { source = value; if (value != null) Markup.XamlReaderCore.LoadDictionary(this, value); }
        }

        internal bool TryGet(object key, out object value)
        {
            if (items.TryGetValue(key, out value)) return true;
            for (int i = MergedDictionaries.Count - 1; i >= 0; i--)
                if (MergedDictionaries[i].TryGet(key, out value)) return true;
            value = null;
            return false;
        }

        public object this[object key]
        {
            get => TryGet(key, out var v) ? v : null;
            set => items[key] = value;
        }

        public void Add(object key, object value) => items.Add(key, value);
        public bool Contains(object key) => TryGet(key, out _);
        public bool ContainsKey(object key) => items.ContainsKey(key);
        public bool Remove(object key) => items.Remove(key);
        public void Clear() => items.Clear();
        public int Count => items.Count;
        public ICollection<object> Keys => items.Keys;
        public ICollection<object> Values => items.Values;
        public bool TryGetValue(object key, out object value) => TryGet(key, out value);
        public bool IsReadOnly => false;
        public void Add(KeyValuePair<object, object> item) => items.Add(item.Key, item.Value);
        public bool Contains(KeyValuePair<object, object> item) => items.ContainsKey(item.Key);
        public void CopyTo(KeyValuePair<object, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<object, object>>)items).CopyTo(array, arrayIndex);
        public bool Remove(KeyValuePair<object, object> item) => items.Remove(item.Key);
        public IEnumerator<KeyValuePair<object, object>> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
        bool IDictionary.IsFixedSize => false;
        ICollection IDictionary.Keys => items.Keys;
        ICollection IDictionary.Values => items.Values;
        void IDictionary.Remove(object key) => items.Remove(key);
        IDictionaryEnumerator IDictionary.GetEnumerator() => items.GetEnumerator();
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => items;
        void ICollection.CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
    }

    /// <summary>Template content kept as XML and instantiated per use.</summary>
    public abstract class FrameworkTemplate : DependencyObject
    {
        internal Markup.DeferredXaml Content;
        internal DependencyObject LoadWith(DependencyObject templatedParent)
        {
            if (Content == null) return null;
            return Content.Instantiate(templatedParent);
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DataTemplate() { }
        public DependencyObject LoadContent() => LoadWith(null);
    }

    public sealed class ControlTemplate : FrameworkTemplate
    {
        public ControlTemplate() { }
        public Type TargetType { get; set; }
    }

    public sealed class ItemsPanelTemplate : FrameworkTemplate { }

    public sealed class VisualStateChangedEventArgs : EventArgs
    {
        public VisualState OldState { get; internal set; }
        public VisualState NewState { get; internal set; }
        public Control Control { get; internal set; }
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }
        public Storyboard Storyboard { get; set; }
    }

    public sealed class VisualTransition : DependencyObject
    {
        public string From { get; set; }
        public string To { get; set; }
        public Duration GeneratedDuration { get; set; }
        public Storyboard Storyboard { get; set; }
    }

    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        public string Name { get; set; }
        public IList States { get; } = new List<object>();
        public IList Transitions { get; } = new List<object>();
        public VisualState CurrentState { get; internal set; }
        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanging;
        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanged;

        internal VisualState Find(string name)
        {
            foreach (var s in States) if (s is VisualState vs && vs.Name == name) return vs;
            return null;
        }

        internal void GoTo(VisualState state, Control control, FrameworkElement root)
        {
            var args = new VisualStateChangedEventArgs { OldState = CurrentState, NewState = state, Control = control };
            CurrentStateChanging?.Invoke(this, args);
            CurrentState?.Storyboard?.StopWithin(root);
            CurrentState = state;
            state.Storyboard?.BeginWithin(root);
            CurrentStateChanged?.Invoke(this, args);
        }
    }

    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), null);

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            var list = obj.GetValue(VisualStateGroupsProperty) as IList;
            if (list == null) { list = new List<object>(); obj.SetValue(VisualStateGroupsProperty, list); }
            return list;
        }

        /// <summary>Finds the state on the control's template root (or the control itself), raises the group's
        /// CurrentStateChanging/Changed and applies the state's storyboard at once.</summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            // useTransitions and the group's Transitions are ignored in this stub. When
            // useTransitions is true, Silverlight plays a matching VisualTransition, or animates
            // over its GeneratedDuration, before settling in the new state.
            if (control == null) return false;
            control.ApplyTemplate();
            var roots = new List<FrameworkElement>();
            if (control.treeChildren.Count > 0 && control.treeChildren[0] is FrameworkElement r) roots.Add(r);
            // This stub also searches the control's own VisualStateGroups. Silverlight's
            // VisualStateManager searches only the root element of the control's template.
            roots.Add(control);
            foreach (var root in roots)
            {
                if (!(root.GetValue(VisualStateGroupsProperty) is IList groups)) continue;
                foreach (var g in groups)
                    if (g is VisualStateGroup group && group.Find(stateName) is VisualState vs)
                    {
                        if (group.CurrentState != vs) group.GoTo(vs, control, root);
                        return true;
                    }
            }
            return false;
        }
    }
}
