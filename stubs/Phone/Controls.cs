// Stand-in for the Windows Phone 7.1 / Silverlight runtime (System.Windows.Controls): controls with default
// templates from their assembly's Themes/generic.xaml, content presentation, items with containers, selection.
// Nothing is drawn or laid out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }
    public enum SelectionMode { Single, Multiple, Extended }
    public enum ClickMode { Release, Press, Hover }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), null);
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true, (d, e) => ((Control)d).IsEnabledChanged?.Invoke(d, e)));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(20.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Control), null);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Control), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(Control), null);
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(Control), null);
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(Control), null);
        public static readonly DependencyProperty IsTabStopProperty = DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty TabIndexProperty = DependencyProperty.Register("TabIndex", typeof(int), typeof(Control), null);

        internal bool templateApplied;
        bool defaultStyleLooked;
        internal FrameworkElement templateRoot;
        internal List<object> templateCreated;

        public Control() { }

        public ControlTemplate Template { get => (ControlTemplate)GetValue(TemplateProperty); set => SetValue(TemplateProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontFamily FontFamily { get => (FontFamily)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }
        public FontStyle FontStyle { get => (FontStyle)GetValue(FontStyleProperty); set => SetValue(FontStyleProperty, value); }
        public HorizontalAlignment HorizontalContentAlignment { get => (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); set => SetValue(HorizontalContentAlignmentProperty, value); }
        public VerticalAlignment VerticalContentAlignment { get => (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); set => SetValue(VerticalContentAlignmentProperty, value); }
        public bool IsTabStop { get => (bool)GetValue(IsTabStopProperty); set => SetValue(IsTabStopProperty, value); }
        public int TabIndex { get => (int)GetValue(TabIndexProperty); set => SetValue(TabIndexProperty, value); }

        /// <summary>The key (a Type) of the default style looked up in that type's assembly's Themes/generic.xaml.</summary>
        protected object DefaultStyleKey { get; set; }

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        /// <summary>Applies the default style and the template once; true when the template was applied now.</summary>
        public bool ApplyTemplate()
        {
            if (templateApplied) return false;
            if (!defaultStyleLooked)
            {
                defaultStyleLooked = true;
                var ds = ThemeResources.FindDefaultStyle(DefaultStyleKey as Type ?? GetType());
                if (ds != null)
                    foreach (var s in ds.AllSetters(GetType()))
                        if (s.Property != null && !HasLocalValue(s.Property) && (styleValues == null || !styleValues.ContainsKey(s.Property)))
                            SetStyleValue(s.Property, s.Value);
            }
            templateApplied = true;
            var t = Template;
            if (t != null)
            {
                templateRoot = t.LoadWith(this) as FrameworkElement;
                if (templateRoot != null) AddTreeChild(templateRoot);
            }
            else PresentWithoutTemplate();
            OnTemplateReady();
            OnApplyTemplate();
            return true;
        }

        internal virtual void PresentWithoutTemplate() { }
        internal virtual void OnTemplateReady() { }

        protected internal DependencyObject GetTemplateChild(string childName)
        {
            if (templateRoot?.nameScope != null && templateRoot.nameScope.TryGetValue(childName, out var v)) return v as DependencyObject;
            return null;
        }

        public bool Focus()
        {
            if (!IsEnabled) return false;
            var old = FocusManager.focused;
            if (old == this) return true;
            FocusManager.focused = this;
            old?.RaiseLostFocus(new RoutedEventArgs { OriginalSource = old });
            RaiseGotFocus(new RoutedEventArgs { OriginalSource = this });
            return true;
        }

        protected virtual void OnManipulationStarted(ManipulationStartedEventArgs e) { }
        protected virtual void OnManipulationDelta(ManipulationDeltaEventArgs e) { }
        protected virtual void OnManipulationCompleted(ManipulationCompletedEventArgs e) { }
        protected virtual void OnMouseMove(MouseEventArgs e) { }
        protected virtual void OnTap(GestureEventArgs e) { }
        protected virtual void OnHold(GestureEventArgs e) { }
        protected virtual void OnGotFocus(RoutedEventArgs e) { }
        protected virtual void OnLostFocus(RoutedEventArgs e) { }
        protected virtual void OnKeyDown(KeyEventArgs e) { }
        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        internal override void OnMouseMoveCore(MouseEventArgs e) => OnMouseMove(e);
        internal override void OnManipulationStartedCore(ManipulationStartedEventArgs e) => OnManipulationStarted(e);
        internal override void OnManipulationDeltaCore(ManipulationDeltaEventArgs e) => OnManipulationDelta(e);
        internal override void OnManipulationCompletedCore(ManipulationCompletedEventArgs e) => OnManipulationCompleted(e);
        internal void CallOnTap(GestureEventArgs e) => OnTap(e);
        internal void CallOnKeyDown(KeyEventArgs e) => OnKeyDown(e);
    }

    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    /// <summary>Which control has the focus (no real keyboard focus exists here).</summary>
    public static class FocusManager
    {
        internal static Control focused;
        public static object GetFocusedElement() => focused;
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null, (d, e) => ((ContentControl)d).OnContentChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), new PropertyMetadata(null, (d, e) => ((ContentControl)d).Represent()));

        public ContentControl() { }
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
            // UI content is the control's logical child even when a template presents it
            if (oldContent is FrameworkElement o && o.logicalParent == this) o.logicalParent = null;
            if (newContent is FrameworkElement n && n.treeParent == null) n.logicalParent = this;
            Represent();
        }

        void Represent() { if (templateApplied && Template == null) PresentWithoutTemplate(); }

        internal override void PresentWithoutTemplate()
        {
            ClearTreeChildren();
            var child = ContentPresenter.Build(Content, ContentTemplate);
            if (child != null) AddTreeChild(child);
        }
    }

    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(null, (d, e) => ((ContentPresenter)d).Present()));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata(null, (d, e) => ((ContentPresenter)d).Present()));

        public ContentPresenter() { }
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

        ContentControl follows;

        /// <summary>Inside a ContentControl's template the presenter shows the templated parent's Content.</summary>
        internal void AttachToTemplatedParent()
        {
            if (templatedParent is ContentControl cc && !HasLocalValue(ContentProperty) && (bindings == null || !bindings.ContainsKey(ContentProperty)))
            {
                follows = cc;
                cc.EffectiveValueChanged += (dp, o, n) => { if (dp == ContentControl.ContentProperty || dp == ContentControl.ContentTemplateProperty) Present(); };
            }
            Present();
        }

        object ShownContent => follows != null ? follows.Content : Content;
        DataTemplate ShownTemplate => follows != null && !HasLocalValue(ContentTemplateProperty) ? follows.ContentTemplate : ContentTemplate;

        internal void Present()
        {
            ClearTreeChildren();
            var child = Build(ShownContent, ShownTemplate);
            if (child != null) AddTreeChild(child);
        }

        /// <summary>UI content is shown itself; other content through the template (its DataContext is the content)
        /// or as a TextBlock with its text.</summary>
        internal static UIElement Build(object content, DataTemplate template)
        {
            if (content is UIElement ui)
            {
                if (ui.treeParent is UIElement p) p.RemoveTreeChild(ui);
                return ui;
            }
            if (template != null)
            {
                var root = template.LoadContent() as FrameworkElement;
                if (root != null) root.DataContext = content;
                return root;
            }
            if (content == null) return null;
            return new TextBlock { Text = content.ToString() };
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);
        public Panel() { Children = new UIElementCollection(this); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public UIElementCollection Children { get; }
        public bool IsItemsHost { get; internal set; }
    }

    /// <summary>A panel's children; adding or removing one links it into the element tree.</summary>
    public sealed class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement owner;
        internal UIElementCollection(UIElement owner) { this.owner = owner; }
        protected override void InsertItem(int index, UIElement item) { base.InsertItem(index, item); owner.InsertTreeChild(index, item); }
        protected override void RemoveItem(int index) { var it = this[index]; base.RemoveItem(index); owner.RemoveTreeChild(it); }
        protected override void SetItem(int index, UIElement item) { RemoveItem(index); InsertItem(index, item); }
        protected override void ClearItems() { foreach (var c in this) owner.RemoveTreeChild(c); base.ClearItems(); }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), null);
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    }

    public class VirtualizingStackPanel : StackPanel
    {
        public static readonly DependencyProperty VirtualizationModeProperty = DependencyProperty.RegisterAttached("VirtualizationMode", typeof(VirtualizationMode), typeof(VirtualizingStackPanel), null);
        public static void SetVirtualizationMode(DependencyObject element, VirtualizationMode value) => element.SetValue(VirtualizationModeProperty, value);
        public static VirtualizationMode GetVirtualizationMode(DependencyObject element) => (VirtualizationMode)element.GetValue(VirtualizationModeProperty);
    }

    public enum VirtualizationMode { Standard, Recycling }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), null);
        public static double GetLeft(UIElement element) => (double)element.GetValue(LeftProperty);
        public static void SetLeft(UIElement element, double length) => element.SetValue(LeftProperty, length);
        public static double GetTop(UIElement element) => (double)element.GetValue(TopProperty);
        public static void SetTop(UIElement element, double length) => element.SetValue(TopProperty, length);
        public static int GetZIndex(UIElement element) => (int)element.GetValue(ZIndexProperty);
        public static void SetZIndex(UIElement element, int value) => element.SetValue(ZIndexProperty, value);
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public RowDefinitionCollection RowDefinitions { get; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; } = new ColumnDefinitionCollection();
        public bool ShowGridLines { get; set; }
        public static int GetRow(FrameworkElement element) => (int)element.GetValue(RowProperty);
        public static void SetRow(FrameworkElement element, int value) => element.SetValue(RowProperty, value);
        public static int GetColumn(FrameworkElement element) => (int)element.GetValue(ColumnProperty);
        public static void SetColumn(FrameworkElement element, int value) => element.SetValue(ColumnProperty, value);
        public static int GetRowSpan(FrameworkElement element) => (int)element.GetValue(RowSpanProperty);
        public static void SetRowSpan(FrameworkElement element, int value) => element.SetValue(RowSpanProperty, value);
        public static int GetColumnSpan(FrameworkElement element) => (int)element.GetValue(ColumnSpanProperty);
        public static void SetColumnSpan(FrameworkElement element, int value) => element.SetValue(ColumnSpanProperty, value);
    }

    public sealed class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
        public double MinHeight { get; set; }
        public double MaxHeight { get; set; } = double.PositiveInfinity;
    }

    public sealed class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
        public double MinWidth { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
    }

    public sealed class RowDefinitionCollection : Collection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition> { }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(null, (d, e) =>
        {
            var b = (Border)d; b.RemoveTreeChild(e.OldValue as UIElement); b.AddTreeChild(e.NewValue as UIElement);
        }));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), null);
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Border), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), null);
        public UIElement Child { get => (UIElement)GetValue(ChildProperty); set => SetValue(ChildProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    [ContentProperty("Inlines")]
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata("", (d, e) => ((TextBlock)d).SyncInlines()));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(20.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextBlock), null);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(TextBlock), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlock), new PropertyMetadata(TextAlignment.Left));
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(TextBlock), null);
        public static readonly DependencyProperty LineHeightProperty = DependencyProperty.Register("LineHeight", typeof(double), typeof(TextBlock), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(TextBlock), null);

        bool syncing;
        public TextBlock() { Inlines = new InlineCollection(); Inlines.Changed += () => { if (!syncing) { syncing = true; Text = Inlines.PlainText; syncing = false; } }; }
        /// <summary>Never null: null reads back as "", as in Silverlight.</summary>
        public string Text { get => (string)GetValue(TextProperty) ?? ""; set => SetValue(TextProperty, value); }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontFamily FontFamily { get => (FontFamily)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }
        public FontStyle FontStyle { get => (FontStyle)GetValue(FontStyleProperty); set => SetValue(FontStyleProperty, value); }
        public TextWrapping TextWrapping { get => (TextWrapping)GetValue(TextWrappingProperty); set => SetValue(TextWrappingProperty, value); }
        public TextAlignment TextAlignment { get => (TextAlignment)GetValue(TextAlignmentProperty); set => SetValue(TextAlignmentProperty, value); }
        public TextTrimming TextTrimming { get => (TextTrimming)GetValue(TextTrimmingProperty); set => SetValue(TextTrimmingProperty, value); }
        public double LineHeight { get => (double)GetValue(LineHeightProperty); set => SetValue(LineHeightProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public InlineCollection Inlines { get; }

        void SyncInlines()
        {
            if (syncing) return;
            syncing = true;
            Inlines.Clear();
            if (!string.IsNullOrEmpty(Text)) Inlines.Add(new Run { Text = Text });
            syncing = false;
        }
    }

    public enum TextTrimming { None, WordEllipsis }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
    public sealed class TextChangedEventArgs : RoutedEventArgs { }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata("", (d, e) =>
        {
            var tb = (TextBox)d;
            if (tb.SelectionStart > tb.Text.Length) tb.SelectionStart = tb.Text.Length;
            tb.TextChanged?.Invoke(tb, new TextChangedEventArgs { OriginalSource = tb });
        }));
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(TextBox), null);
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty AcceptsReturnProperty = DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBox), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBox), new PropertyMetadata(TextAlignment.Left));
        public static readonly DependencyProperty InputScopeProperty = DependencyProperty.Register("InputScope", typeof(InputScope), typeof(TextBox), null);

        public TextBox() { }
        public string Text { get => (string)GetValue(TextProperty) ?? ""; set => SetValue(TextProperty, value ?? ""); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public bool AcceptsReturn { get => (bool)GetValue(AcceptsReturnProperty); set => SetValue(AcceptsReturnProperty, value); }
        public TextWrapping TextWrapping { get => (TextWrapping)GetValue(TextWrappingProperty); set => SetValue(TextWrappingProperty, value); }
        public TextAlignment TextAlignment { get => (TextAlignment)GetValue(TextAlignmentProperty); set => SetValue(TextAlignmentProperty, value); }
        public InputScope InputScope { get => (InputScope)GetValue(InputScopeProperty); set => SetValue(InputScopeProperty, value); }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        public string SelectedText
        {
            get { int s = Math.Min(SelectionStart, Text.Length); return Text.Substring(s, Math.Min(SelectionLength, Text.Length - s)); }
            set { int s = Math.Min(SelectionStart, Text.Length); int l = Math.Min(SelectionLength, Text.Length - s); Text = Text.Substring(0, s) + value + Text.Substring(s + l); SelectionStart = s + (value ?? "").Length; SelectionLength = 0; }
        }
        public event TextChangedEventHandler TextChanged;
        /// <summary>
        /// Nothing in this stub ever raises this event, not even Select or SelectAll. Silverlight's
        /// TextBox raises it whenever the selection changes.
        /// </summary>
        public event RoutedEventHandler SelectionChanged;
        public void SelectAll() { SelectionStart = 0; SelectionLength = Text.Length; }
        /// <summary>
        /// Neither value is checked or clamped here. Silverlight's TextBox throws for a negative
        /// start or length.
        /// </summary>
        public void Select(int start, int length) { SelectionStart = start; SelectionLength = length; }
    }

    public sealed class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata("", (d, e) => ((PasswordBox)d).PasswordChanged?.Invoke(d, new RoutedEventArgs { OriginalSource = d })));
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(PasswordBox), null);
        public string Password { get => (string)GetValue(PasswordProperty) ?? ""; set => SetValue(PasswordProperty, value ?? ""); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public char PasswordChar { get; set; } = '●';
        public event RoutedEventHandler PasswordChanged;
        /// <summary>
        /// The body is empty, so nothing is selected. Silverlight's PasswordBox selects all of the
        /// password's characters.
        /// </summary>
        public void SelectAll() { }
    }

    public class Button : ButtonBase { public Button() { } }

    public class HyperlinkButton : ButtonBase
    {
        public static readonly DependencyProperty NavigateUriProperty = DependencyProperty.Register("NavigateUri", typeof(Uri), typeof(HyperlinkButton), null);
        public HyperlinkButton() { }
        public Uri NavigateUri { get => (Uri)GetValue(NavigateUriProperty); set => SetValue(NavigateUriProperty, value); }
        public string TargetName { get; set; }
        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null) Microsoft.Phone.Controls.PhoneApplicationFrame.Current?.Navigate(NavigateUri);
        }
    }

    public class CheckBox : ToggleButton { public CheckBox() { } }
    public class RadioButton : ToggleButton
    {
        public RadioButton() { }
        public string GroupName { get; set; }
        /// <summary>
        /// Checking a radio button here never unchecks the others in its GroupName or its parent
        /// panel. Silverlight unchecks them.
        /// </summary>
        protected internal override void OnToggle() { IsChecked = true; }
    }

    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), new PropertyMetadata(null, (d, e) => ((Image)d).OnSourceChanged(e.OldValue as BitmapImage, e.NewValue as BitmapImage)));
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Image), new PropertyMetadata(Stretch.Uniform));
        public Image() { }
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Stretch Stretch { get => (Stretch)GetValue(StretchProperty); set => SetValue(StretchProperty, value); }
        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        void OnSourceChanged(BitmapImage old, BitmapImage now)
        {
            if (old != null) { old.ImageOpened -= Forward; old.ImageFailed -= ForwardFail; }
            if (now != null) { now.ImageOpened += Forward; now.ImageFailed += ForwardFail; }
        }
        void Forward(object s, RoutedEventArgs e) => ImageOpened?.Invoke(this, e);
        void ForwardFail(object s, ExceptionRoutedEventArgs e) => ImageFailed?.Invoke(this, e);
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null, (d, e) =>
        {
            var uc = (UserControl)d; uc.RemoveTreeChild(e.OldValue as UIElement); uc.AddTreeChild(e.NewValue as UIElement);
        }));
        public UserControl() { }
        public UIElement Content { get => (UIElement)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class ScrollViewer : ContentControl
    {
        /// <summary>
        /// Visible is the default here. In Silverlight the vertical bar's default is Auto.
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled));
        public ScrollViewer() { }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public double VerticalOffset { get; private set; }
        public double HorizontalOffset { get; private set; }
        public double ScrollableHeight => Math.Max(0, ExtentHeight - ViewportHeight);
        public double ScrollableWidth { get; internal set; }
        /// <summary>The nearest set Height from here up (the list's), else the screen's.</summary>
        public double ViewportHeight
        {
            get
            {
                for (var e = this as FrameworkElement; e != null; e = e.treeParent as FrameworkElement)
                    if (!double.IsNaN(e.Height)) return e.Height;
                return Application.Current?.Host.Content.ActualHeight ?? 800;
            }
        }
        public double ExtentHeight => treeChildren.Count == 0 ? 0 : treeChildren.Max(c => c.MeasuredHeight());
        /// <summary>Scrolls within the content, then raises LayoutUpdated, as the layout pass after a scroll does.</summary>
        public void ScrollToVerticalOffset(double offset) { VerticalOffset = Math.Max(0, Math.Min(offset, ScrollableHeight)); RaiseLayoutUpdated(); }
        /// <summary>
        /// Only negative offsets are clamped here. Silverlight also caps the offset at
        /// ScrollableWidth.
        /// </summary>
        public void ScrollToHorizontalOffset(double offset) => HorizontalOffset = Math.Max(0, offset);
        public static void SetVerticalScrollBarVisibility(DependencyObject element, ScrollBarVisibility v) => element.SetValue(VerticalScrollBarVisibilityProperty, v);
        public static ScrollBarVisibility GetVerticalScrollBarVisibility(DependencyObject element) => (ScrollBarVisibility)element.GetValue(VerticalScrollBarVisibilityProperty);
        public static void SetHorizontalScrollBarVisibility(DependencyObject element, ScrollBarVisibility v) => element.SetValue(HorizontalScrollBarVisibilityProperty, v);
        public static ScrollBarVisibility GetHorizontalScrollBarVisibility(DependencyObject element) => (ScrollBarVisibility)element.GetValue(HorizontalScrollBarVisibilityProperty);
    }

    public class ProgressBar : RangeBase
    {
        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBar), null);
        public ProgressBar() { }
        public bool IsIndeterminate { get => (bool)GetValue(IsIndeterminateProperty); set => SetValue(IsIndeterminateProperty, value); }
    }

    public class Slider : RangeBase
    {
        public Orientation Orientation { get; set; } = Orientation.Horizontal;
    }

    [ContentProperty("Blocks")]
    public class RichTextBox : Control
    {
        public RichTextBox() { }
        public BlockCollection Blocks { get; } = new BlockCollection();
        public bool IsReadOnly { get; set; } = true;
        public TextWrapping TextWrapping { get; set; } = TextWrapping.Wrap;
        public string Xaml { get; set; }
        public TextAlignment TextAlignment { get; set; }
    }

    public sealed class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; internal set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }

    // ------------------------------------------------------------------ items

    /// <summary>The items of an ItemsControl; mirrors ItemsSource when one is set.</summary>
    public sealed class ItemCollection : ObservableCollection<object>
    {
        internal ItemCollection() { }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null, (d, e) => ((ItemsControl)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(null, (d, e) => ((ItemsControl)d).Regenerate()));
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), null);
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), null);
        public static readonly DependencyProperty ItemContainerStyleProperty = DependencyProperty.Register("ItemContainerStyle", typeof(Style), typeof(ItemsControl), null);

        INotifyCollectionChanged observed;
        internal UIElement itemsHost;
        internal readonly List<DependencyObject> containers = new List<DependencyObject>();

        public ItemsControl()
        {
            Items = new ItemCollection();
            Items.CollectionChanged += OnItemsCollectionChanged;
            ItemContainerGenerator = new ItemContainerGenerator(this);
        }

        public ItemCollection Items { get; }
        public ItemContainerGenerator ItemContainerGenerator { get; }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public ItemsPanelTemplate ItemsPanel { get => (ItemsPanelTemplate)GetValue(ItemsPanelProperty); set => SetValue(ItemsPanelProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        public Style ItemContainerStyle { get => (Style)GetValue(ItemContainerStyleProperty); set => SetValue(ItemContainerStyleProperty, value); }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (observed != null) observed.CollectionChanged -= OnSourceChanged;
            observed = newValue as INotifyCollectionChanged;
            if (observed != null) observed.CollectionChanged += OnSourceChanged;
            ResetFromSource();
        }

        void ResetFromSource()
        {
            Items.CollectionChanged -= OnItemsCollectionChanged;
            // Items already added by hand are dropped without error in this stub. Silverlight
            // throws when ItemsSource is set while Items is not empty, and it also rejects changes
            // to Items while ItemsSource is set.
            Items.Clear();
            if (ItemsSource != null) foreach (var o in ItemsSource) Items.Add(o);
            Items.CollectionChanged += OnItemsCollectionChanged;
            OnItemsCollectionChanged(Items, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // the source may be changed from a worker thread's callback already marshalled here; apply the same change to Items
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
                    for (int i = 0; i < e.NewItems.Count; i++) Items.Insert(e.NewStartingIndex + i, e.NewItems[i]);
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
                    for (int i = 0; i < e.OldItems.Count; i++) Items.RemoveAt(e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace when e.NewStartingIndex >= 0:
                    for (int i = 0; i < e.NewItems.Count; i++) Items[e.NewStartingIndex + i] = e.NewItems[i];
                    break;
                default:
                    ResetFromSource();
                    break;
            }
        }

        void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // element items belong to this control even before it is shown (menu items see the menu's DataContext)
            if (e.NewItems != null)
                foreach (var it in e.NewItems)
                    if (it is FrameworkElement fe && fe.Parent == null) Adopt(fe);
            if (itemsHost != null)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        for (int i = 0; i < e.NewItems.Count; i++) InsertContainer(e.NewStartingIndex + i, e.NewItems[i]);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        for (int i = 0; i < e.OldItems.Count; i++) RemoveContainer(e.OldStartingIndex);
                        break;
                    default:
                        Regenerate();
                        break;
                }
            }
            OnItemsChanged(e);
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }

        protected virtual DependencyObject GetContainerForItemOverride() => new ContentPresenter();
        protected virtual bool IsItemItsOwnContainerOverride(object item) => item is UIElement;

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element == item) return;
            var tmpl = ItemTemplate ?? DisplayTemplate();
            if (element is ContentControl cc)
            {
                cc.DataContext = item;
                if (tmpl != null && !cc.HasLocalValue(ContentControl.ContentTemplateProperty)) cc.ContentTemplate = tmpl;
                cc.Content = item;
            }
            else if (element is ContentPresenter cp)
            {
                cp.DataContext = item;
                cp.ContentTemplate = tmpl;
                cp.Content = item;
            }
            if (ItemContainerStyle != null && element is FrameworkElement fe && fe.Style == null) fe.Style = ItemContainerStyle;
        }

        DataTemplate DisplayTemplate()
        {
            if (string.IsNullOrEmpty(DisplayMemberPath)) return null;
            return Markup.XamlReaderCore.TextTemplate(DisplayMemberPath);
        }

        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item) { }

        internal override void PresentWithoutTemplate() { itemsHost = this; Regenerate(); }

        internal override void OnTemplateReady()
        {
            if (itemsHost != null) return;
            // the template's ItemsPresenter hosts the containers; without one they go beside the template root
            var presenter = templateCreated?.OfType<ItemsPresenter>().FirstOrDefault();
            itemsHost = presenter != null ? presenter.Host : this;
            Regenerate();
        }

        internal void Regenerate()
        {
            if (itemsHost == null) return;
            for (int i = containers.Count - 1; i >= 0; i--) RemoveContainer(i);
            for (int i = 0; i < Items.Count; i++) InsertContainer(i, Items[i]);
        }

        void InsertContainer(int index, object item)
        {
            DependencyObject c = IsItemItsOwnContainerOverride(item) ? (DependencyObject)item : GetContainerForItemOverride();
            containers.Insert(index, c);
            if (c is UIElement ui)
            {
                int offset = itemsHost == this && templateRoot != null ? 1 : 0;
                if (itemsHost is Panel p) p.Children.Insert(Math.Min(index, p.Children.Count), ui);
                else itemsHost.InsertTreeChild(index + offset, ui);
            }
            if (c is FrameworkElement fe && fe.logicalParent == null) fe.logicalParent = this;
            PrepareContainerForItemOverride(c, item);
        }

        void RemoveContainer(int index)
        {
            var c = containers[index];
            containers.RemoveAt(index);
            if (c is UIElement ui)
            {
                if (itemsHost is Panel p) p.Children.Remove(ui);
                else itemsHost.RemoveTreeChild(ui);
            }
            ClearContainerForItemOverride(c, null);
        }

        internal int IndexOfContainer(DependencyObject c) => containers.IndexOf(c);

        /// <summary>The ItemsControl that made <paramref name="element"/> as a container, if any.</summary>
        public static ItemsControl ItemsControlFromItemContainer(DependencyObject element)
        {
            for (var d = (element as FrameworkElement)?.Parent; d != null; d = (d as FrameworkElement)?.Parent)
                if (d is ItemsControl ic) return ic.containers.Contains(element) ? ic : null;
            return null;
        }
    }

    public sealed class ItemsPresenter : FrameworkElement
    {
        UIElement host;
        internal UIElement Host
        {
            get
            {
                if (host == null)
                {
                    var ic = templatedParent as ItemsControl;
                    host = ic?.ItemsPanel?.LoadWith(null) as Panel ?? new StackPanel();
                    if (host is Panel p) p.IsItemsHost = true;
                    AddTreeChild(host);
                }
                return host;
            }
        }
    }

    public sealed class ItemContainerGenerator
    {
        readonly ItemsControl owner;
        internal ItemContainerGenerator(ItemsControl owner) { this.owner = owner; }

        /// <summary>
        /// Every item gets a container as soon as there is an items host, whatever the panel. So
        /// this returns a container for any valid index. Under Silverlight's
        /// VirtualizingStackPanel, an item that was never realized gives null.
        /// </summary>
        public DependencyObject ContainerFromIndex(int index)
            => index >= 0 && index < owner.containers.Count ? owner.containers[index] : null;

        public DependencyObject ContainerFromItem(object item)
        {
            int i = owner.Items.IndexOf(item);
            return ContainerFromIndex(i);
        }

        public object ItemFromContainer(DependencyObject container)
        {
            int i = owner.IndexOfContainer(container);
            return i >= 0 && i < owner.Items.Count ? owner.Items[i] : null;
        }

        public int IndexFromContainer(DependencyObject container) => owner.IndexOfContainer(container);
    }

    public class ListBox : Selector
    {
        /// <summary>
        /// Multiple and Extended are stored but change nothing in this stub. Selection stays
        /// single, unlike Silverlight, where they let several items be selected.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(ListBox), null);
        public ListBox() { }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        /// <summary>
        /// This is a fresh list holding at most the single selected item, so adding to it or
        /// removing from it selects nothing. Silverlight's SelectedItems is the live collection of
        /// every selected item.
        /// </summary>
        public IList SelectedItems => SelectedItem == null ? new List<object>() : new List<object> { SelectedItem };
        protected override DependencyObject GetContainerForItemOverride() => new ListBoxItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is ListBoxItem;
        /// <summary>Scrolls the list's ScrollViewer so the item's row is at the top (the rows above it, measured).</summary>
        public void ScrollIntoView(object item)
        {
            int index = Items.IndexOf(item);
            var sv = FirstScrollViewer(this);
            if (index < 0 || sv == null) return;
            double offset = 0;
            for (int i = 0; i < index; i++) offset += (ItemContainerGenerator.ContainerFromIndex(i) as UIElement)?.MeasuredHeight() ?? 0;
            sv.ScrollToVerticalOffset(offset);
        }

        static ScrollViewer FirstScrollViewer(UIElement e)
        {
            foreach (var c in e.treeChildren)
                if ((c as ScrollViewer ?? FirstScrollViewer(c)) is ScrollViewer sv) return sv;
            return null;
        }
    }

    public class ListBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ListBoxItem), new PropertyMetadata(false, (d, e) => ((ListBoxItem)d).OnIsSelectedChanged((bool)e.NewValue)));
        public ListBoxItem() { }
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

        void OnIsSelectedChanged(bool selected)
        {
            if (ItemsControl.ItemsControlFromItemContainer(this) is Selector s)
            {
                int i = s.ItemContainerGenerator.IndexFromContainer(this);
                if (selected && s.SelectedIndex != i) s.SelectedIndex = i;
                else if (!selected && s.SelectedIndex == i) s.SelectedIndex = -1;
            }
        }
    }

    public class Page : UserControl
    {
        public Page() { }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; } = new NavigationContext(new Dictionary<string, string>());
        public string Title { get; set; }
        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        internal void CallNavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);
        internal void CallNavigatedFrom(NavigationEventArgs e) => OnNavigatedFrom(e);
        internal void CallNavigatingFrom(NavigatingCancelEventArgs e) => OnNavigatingFrom(e);
    }

    public class Frame : ContentControl
    {
        public Frame() { }
        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;
        public event NavigationStoppedEventHandler NavigationStopped;
        internal void RaiseNavigated(NavigationEventArgs e) => Navigated?.Invoke(this, e);
        internal void RaiseNavigating(NavigatingCancelEventArgs e) => Navigating?.Invoke(this, e);
        internal bool RaiseNavigationFailed(NavigationFailedEventArgs e) { NavigationFailed?.Invoke(this, e); return NavigationFailed != null; }

        internal NavigationService service;
        public bool Navigate(Uri source) => service.Navigate(source);
        public void GoBack() => service.GoBack();
        public bool CanGoBack => service.CanGoBack;
        public Uri Source => service.Source;
        public Uri CurrentSource => service.CurrentSource;
        public IEnumerable<JournalEntry> BackStack => service.BackStack;
        public JournalEntry RemoveBackEntry() => service.RemoveBackEntry();
    }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, (d, e) => ((Selector)d).OnSelectedIndexChanged((int)e.OldValue, (int)e.NewValue)));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(null, (d, e) => ((Selector)d).OnSelectedItemChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty SelectedValuePathProperty = DependencyProperty.Register("SelectedValuePath", typeof(string), typeof(Selector), null);

        bool syncing;
        internal Selector() { }

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string SelectedValuePath { get => (string)GetValue(SelectedValuePathProperty); set => SetValue(SelectedValuePathProperty, value); }

        public object SelectedValue
        {
            get
            {
                var item = SelectedItem;
                if (item == null || string.IsNullOrEmpty(SelectedValuePath)) return item;
                return Data.PathValue.Evaluate(item, SelectedValuePath);
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>Pivot and ListPicker always keep an item selected when they have items: the ListPicker as soon as
        /// items come (even while its XAML is read), the Pivot once it is shown.</summary>
        internal virtual bool SelectsFirst => false;
        internal virtual bool SelectsFirstWhileParsing => false;

        internal override void OnGoingLive()
        {
            base.OnGoingLive();
            if (SelectsFirst && SelectedIndex < 0 && Items.Count > 0) SelectedIndex = 0;
        }

        void OnSelectedIndexChanged(int oldIndex, int newIndex)
        {
            if (syncing) return;
            object oldItem = SelectedItem;
            object newItem = newIndex >= 0 && newIndex < Items.Count ? Items[newIndex] : null;
            if (newItem == null && newIndex != -1) { syncing = true; SelectedIndex = -1; syncing = false; newIndex = -1; }
            Commit(oldIndex, oldItem, newIndex, newItem);
        }

        void OnSelectedItemChanged(object oldItem, object newItem)
        {
            if (syncing) return;
            int oldIndex = SelectedIndex;
            int newIndex = newItem == null ? -1 : Items.IndexOf(newItem);
            if (newIndex < 0 && newItem != null) { syncing = true; SelectedItem = oldItem; syncing = false; return; }
            Commit(oldIndex, oldItem, newIndex, newItem);
        }

        void Commit(int oldIndex, object oldItem, int newIndex, object newItem)
        {
            syncing = true;
            SelectedIndex = newIndex;
            SelectedItem = newItem;
            syncing = false;
            UpdateContainers(oldIndex, newIndex);
            if (oldIndex == newIndex && Equals(oldItem, newItem)) return;
            var removed = oldItem == null ? new List<object>() : new List<object> { oldItem };
            var added = newItem == null ? new List<object>() : new List<object> { newItem };
            OnSelectionChanged(new SelectionChangedEventArgs(removed, added) { OriginalSource = this });
        }

        void UpdateContainers(int oldIndex, int newIndex)
        {
            syncing = true;
            if (ItemContainerGenerator.ContainerFromIndex(oldIndex) is ListBoxItem o && oldIndex != newIndex) o.IsSelected = false;
            if (ItemContainerGenerator.ContainerFromIndex(newIndex) is ListBoxItem n) n.IsSelected = true;
            syncing = false;
        }

        internal virtual void OnSelectionChanged(SelectionChangedEventArgs e) => SelectionChanged?.Invoke(this, e);

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            var sel = SelectedItem;
            int idx = sel == null ? -1 : Items.IndexOf(sel);
            if (sel != null && idx < 0) SelectedIndex = -1;
            else if (idx != SelectedIndex) { syncing = true; SelectedIndex = idx; syncing = false; }
            if (SelectsFirst && (isLive || SelectsFirstWhileParsing) && SelectedIndex < 0 && Items.Count > 0) SelectedIndex = 0;
        }
    }

    public abstract class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonBase), null);
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonBase), null);
        public static readonly DependencyProperty ClickModeProperty = DependencyProperty.Register("ClickMode", typeof(ClickMode), typeof(ButtonBase), null);
        protected ButtonBase() { }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ClickMode ClickMode { get => (ClickMode)GetValue(ClickModeProperty); set => SetValue(ClickModeProperty, value); }
        public bool IsPressed { get; internal set; }
        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
        }

        internal void PerformClick() { if (IsEnabled) OnClick(); }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, (d, e) => ((ToggleButton)d).OnIsCheckedChanged((bool?)e.NewValue)));
        public ToggleButton() { }
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public bool IsThreeState { get; set; }
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public event RoutedEventHandler Indeterminate;

        void OnIsCheckedChanged(bool? v)
        {
            var e = new RoutedEventArgs { OriginalSource = this };
            if (v == true) Checked?.Invoke(this, e);
            else if (v == false) Unchecked?.Invoke(this, e);
            else Indeterminate?.Invoke(this, e);
        }

        protected override void OnClick() { OnToggle(); base.OnClick(); }
        /// <summary>
        /// IsThreeState is ignored here, so a click only flips between true and false. In
        /// Silverlight a three-state toggle also passes through null.
        /// </summary>
        protected internal virtual void OnToggle() { IsChecked = !(IsChecked ?? false); }
    }

    public abstract class RangeBase : Control
    {
        /// <summary>
        /// The value is never coerced into the Minimum to Maximum range in this stub. Silverlight's
        /// RangeBase coerces it.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, (d, e) => ((RangeBase)d).ValueChanged?.Invoke(d, new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue))));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));
        protected RangeBase() { }
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);
    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; }
        public T NewValue { get; }
    }

    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), new PropertyMetadata(null, (d, e) =>
        {
            var p = (Popup)d; p.RemoveTreeChild(e.OldValue as UIElement); p.AddTreeChild(e.NewValue as UIElement);
        }));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(false, (d, e) =>
        {
            var p = (Popup)d;
            if ((bool)e.NewValue) { Popup.open.Add(p); if (!p.isLive && p.treeParent == null) p.GoLive(); p.Opened?.Invoke(p, EventArgs.Empty); }
            else { Popup.open.Remove(p); if (p.treeParent == null && p.isLive) p.GoDead(); p.Closed?.Invoke(p, EventArgs.Empty); }
        }));
        internal static readonly List<Popup> open = new List<Popup>();
        public Popup() { }
        public UIElement Child { get => (UIElement)GetValue(ChildProperty); set => SetValue(ChildProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public event EventHandler Opened;
        public event EventHandler Closed;
        /// <summary>Host API: the popups open now (shown above the page).</summary>
        public static IList<Popup> OpenPopups => open.ToArray();
    }
}
