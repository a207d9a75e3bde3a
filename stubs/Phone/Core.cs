// Stand-in for the Windows Phone 7.1 / Silverlight runtime (System.Windows core): dependency properties,
// the value store with metadata defaults, change callbacks, and the plain value types.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        { DefaultValue = defaultValue; PropertyChangedCallback = propertyChangedCallback; }
        public object DefaultValue { get; set; }
        public PropertyChangedCallback PropertyChangedCallback { get; set; }
    }

    public sealed class DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty p, object o, object n) { Property = p; OldValue = o; NewValue = n; }
        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class DependencyProperty
    {
        static readonly Dictionary<(Type, string), DependencyProperty> registry = new Dictionary<(Type, string), DependencyProperty>();
        public static readonly object UnsetValue = new object();

        DependencyProperty() { }
        internal string Name { get; private set; }
        internal Type PropertyType { get; private set; }
        internal Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }
        internal bool IsAttached { get; private set; }
        internal bool Inherits { get; set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
            => Make(name, propertyType, ownerType, typeMetadata, false);

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
            => Make(name, propertyType, ownerType, defaultMetadata, true);

        static DependencyProperty Make(string name, Type propertyType, Type ownerType, PropertyMetadata md, bool attached)
        {
            var dp = new DependencyProperty { Name = name, PropertyType = propertyType, OwnerType = ownerType, Metadata = md, IsAttached = attached };
            lock (registry) registry[(ownerType, name)] = dp;
            return dp;
        }

        /// <summary>The default from the metadata; value types fall back to default(T) when the metadata gives none.</summary>
        internal object DefaultValue
        {
            get
            {
                object v = Metadata?.DefaultValue;
                if (v == null && PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null)
                    return Activator.CreateInstance(PropertyType);
                return v;
            }
        }

        /// <summary>Finds a property registered by <paramref name="owner"/> or one of its bases.</summary>
        internal static DependencyProperty Lookup(Type owner, string name)
        {
            for (Type t = owner; t != null; t = t.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (registry)
                    if (registry.TryGetValue((t, name), out var dp)) return dp;
            }
            return null;
        }

        public override string ToString() => OwnerType.Name + "." + Name;
    }

    public abstract class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> local = new Dictionary<DependencyProperty, object>();
        internal Dictionary<DependencyProperty, object> styleValues;
        internal Dictionary<DependencyProperty, Data.BindingExpressionBase> bindings;
        /// <summary>Raised after any dependency property's effective value changed (bindings and templates listen).</summary>
        internal event Action<DependencyProperty, object, object> EffectiveValueChanged;

        protected DependencyObject() { }

        public Dispatcher Dispatcher => Dispatcher.UIDispatcher;
        public bool CheckAccess() => Dispatcher.CheckAccess();

        /// <summary>
        /// Values here come only from the local store, style setters, the inheritance parent and
        /// the metadata default. Silverlight also ranks animated values in its precedence, so an
        /// animated value never shows through this stub's GetValue.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            if (local.TryGetValue(dp, out var v)) return v;
            if (styleValues != null && styleValues.TryGetValue(dp, out v)) return v;
            if (dp.Inherits)
            {
                var p = InheritanceParent;
                if (p != null) return p.GetValue(dp);
            }
            return dp.DefaultValue;
        }

        public object ReadLocalValue(DependencyProperty dp) => local.TryGetValue(dp, out var v) ? v : DependencyProperty.UnsetValue;

        internal bool HasLocalValue(DependencyProperty dp) => local.ContainsKey(dp);

        public void SetValue(DependencyProperty dp, object value)
        {
            // A value set from code replaces a one-way binding, as in Silverlight.
            if (bindings != null && bindings.TryGetValue(dp, out var be))
            {
                if (be.IsTwoWay) { SetValueCore(dp, value); be.UpdateSource(); return; }
                bindings.Remove(dp); be.Detach();
            }
            SetValueCore(dp, value);
        }

        internal void SetValueCore(DependencyProperty dp, object value)
        {
            value = Markup.XamlValues.Coerce(value, dp.PropertyType);
            if (!Markup.XamlValues.Fits(value, dp.PropertyType))
                throw new ArgumentException("A " + (value?.GetType().Name ?? "null") + " cannot be the value of " + dp + " (" + dp.PropertyType.Name + ").");
            object old = GetValue(dp);
            local[dp] = value;
            Changed(dp, old);
        }

        public void ClearValue(DependencyProperty dp)
        {
            if (bindings != null && bindings.TryGetValue(dp, out var be)) { bindings.Remove(dp); be.Detach(); }
            object old = GetValue(dp);
            if (local.Remove(dp)) Changed(dp, old);
        }

        internal void SetStyleValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            value = Markup.XamlValues.Coerce(value, dp.PropertyType);
            if (!Markup.XamlValues.Fits(value, dp.PropertyType)) { Markup.XamlReaderCore.Warn("Style setter: a " + value?.GetType().Name + " does not fit " + dp); return; }
            styleValues ??= new Dictionary<DependencyProperty, object>();
            styleValues[dp] = value;
            Changed(dp, old);
        }

        void Changed(DependencyProperty dp, object old)
        {
            object now = GetValue(dp);
            if (Equals(old, now)) return;
            dp.Metadata?.PropertyChangedCallback?.Invoke(this, new DependencyPropertyChangedEventArgs(dp, old, now));
            OnEffectiveValueChanged(dp, old, now);
            EffectiveValueChanged?.Invoke(dp, old, now);
        }

        internal virtual void OnEffectiveValueChanged(DependencyProperty dp, object oldValue, object newValue) { }

        /// <summary>The object inherited values (DataContext) come from.</summary>
        internal virtual DependencyObject InheritanceParent => null;

        internal void SetBindingExpression(DependencyProperty dp, Data.BindingExpressionBase be)
        {
            bindings ??= new Dictionary<DependencyProperty, Data.BindingExpressionBase>();
            if (bindings.TryGetValue(dp, out var old)) old.Detach();
            bindings[dp] = be;
        }

        List<Data.BindingExpressionBase> clrBindings;
        internal void AddClrBinding(Data.BindingExpressionBase be) => (clrBindings ??= new List<Data.BindingExpressionBase>()).Add(be);

        /// <summary>Re-evaluates bindings whose source is the inherited DataContext.</summary>
        internal void RefreshDataContextBindings()
        {
            if (bindings != null)
                foreach (var be in new List<Data.BindingExpressionBase>(bindings.Values)) be.OnDataContextChanged();
            if (clrBindings != null)
                foreach (var be in clrBindings.ToArray()) be.OnDataContextChanged();
        }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { NoWrap = 1, Wrap = 2 }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum FontStyle { Normal, Italic }
    public enum GridUnitType { Auto, Pixel, Star }
    public enum MessageBoxButton { OK = 0, OKCancel = 1 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }
    public enum FlowDirection { LeftToRight, RightToLeft }

    public struct Thickness
    {
        public Thickness(double uniformLength) { Left = Top = Right = Bottom = uniformLength; }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) { TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius; }
        public CornerRadius(double topLeft, double topRight, double bottomRight, double bottomLeft)
        { TopLeft = topLeft; TopRight = topRight; BottomRight = bottomRight; BottomLeft = bottomLeft; }
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; HasTimeSpan = true; }
        public TimeSpan TimeSpan { get; }
        public bool HasTimeSpan { get; }
        /// <summary>
        /// Automatic is the default struct here, with HasTimeSpan false. Silverlight's Duration
        /// also has a Forever value, which this stub has no form of.
        /// </summary>
        public static Duration Automatic => default;
        public static implicit operator Duration(TimeSpan t) => new Duration(t);
    }

    public struct FontWeight
    {
        internal int Weight;
        public override string ToString() => Weight.ToString(CultureInfo.InvariantCulture);
    }

    public static class FontWeights
    {
        static FontWeight W(int w) => new FontWeight { Weight = w };
        public static FontWeight Thin => W(100);
        public static FontWeight Light => W(300);
        public static FontWeight Normal => W(400);
        public static FontWeight SemiBold => W(600);
        public static FontWeight Bold => W(700);
        public static FontWeight Black => W(900);
    }

    public struct FontStretch { }

    public class RoutedEventArgs : EventArgs
    {
        public RoutedEventArgs() { }
        public object OriginalSource { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public sealed class RoutedEvent
    {
        internal RoutedEvent(string name) { Name = name; }
        internal string Name { get; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplateVisualStateAttribute : Attribute
    {
        public string Name { get; set; }
        public string GroupName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class StyleTypedPropertyAttribute : Attribute
    {
        public string Property { get; set; }
        public Type StyleTargetType { get; set; }
    }

    /// <summary>The running package; its Dispatcher is the one UI thread.</summary>
    public sealed class Deployment : DependencyObject
    {
        static readonly Deployment current = new Deployment();
        public static Deployment Current => current;
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace System.Windows.Interop
{
    /// <summary>Placeholder: the namespace is imported but no type of it is used.</summary>
    public sealed class SilverlightHost { }
}

namespace System.Windows.Ink
{
    /// <summary>Placeholder: the namespace is imported (template using) but no type of it is used.</summary>
    public sealed class Stroke { }
}
