// Stand-in for the Windows Phone 7.1 / Silverlight runtime (System.Windows.Data): {Binding} with Path, Converter,
// ConverterParameter, Mode, ElementName, Source, RelativeSource; bindings follow INotifyPropertyChanged,
// dependency property changes and DataContext changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }
    public enum UpdateSourceTrigger { Default = 0, PropertyChanged = 1, Explicit = 3 }
    public enum RelativeSourceMode { TemplatedParent = 1, Self = 2 }

    public class RelativeSource
    {
        public RelativeSource() { }
        public RelativeSource(RelativeSourceMode mode) { Mode = mode; }
        public RelativeSourceMode Mode { get; set; }
    }

    public class Binding
    {
        public Binding() { }
        public Binding(string path) { Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; } = BindingMode.OneWay;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public CultureInfo ConverterCulture { get; set; }
        public string ElementName { get; set; }
        public object Source { get; set; }
        public RelativeSource RelativeSource { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
        /// <summary>
        /// UpdateSourceTrigger is stored but never read. A two-way target set from code writes back
        /// to its source at once, even when Explicit is given. In Silverlight, Explicit waits for
        /// an UpdateSource call.
        /// </summary>
        public UpdateSourceTrigger UpdateSourceTrigger { get; set; }
        /// <summary>
        /// NotifyOnValidationError, ValidatesOnExceptions and ValidatesOnNotifyDataErrors are never
        /// read. An exception thrown by the source setter during UpdateSource propagates to the
        /// caller of SetValue. Silverlight, with these flags set, turns it into a validation error
        /// instead.
        /// </summary>
        public bool NotifyOnValidationError { get; set; }
        public bool ValidatesOnExceptions { get; set; }
        public bool ValidatesOnNotifyDataErrors { get; set; }
    }

    public abstract class BindingExpressionBase
    {
        internal abstract void OnDataContextChanged();
        internal abstract void Detach();
        internal abstract void UpdateSource();
        internal abstract bool IsTwoWay { get; }
    }

    /// <summary>A live binding: target (a dependency property, or a plain CLR property anchored on an element for
    /// its DataContext) ← source path.</summary>
    public sealed class BindingExpression : BindingExpressionBase
    {
        readonly object target;
        readonly DependencyProperty dp;
        readonly PropertyInfo clrProperty;
        readonly FrameworkElement anchor;
        readonly Binding binding;
        readonly List<Action> unsubscribe = new List<Action>();
        object leafOwner; string leafName;
        bool updating;

        BindingExpression(object target, DependencyProperty dp, PropertyInfo clr, FrameworkElement anchor, Binding binding)
        {
            this.target = target; this.dp = dp; clrProperty = clr; this.anchor = anchor; this.binding = binding;
        }

        public object DataItem { get; private set; }
        public Binding ParentBinding => binding;

        internal override bool IsTwoWay => binding.Mode == BindingMode.TwoWay;

        internal static BindingExpression Attach(DependencyObject target, DependencyProperty dp, Binding binding)
        {
            var be = new BindingExpression(target, dp, null, target as FrameworkElement, binding);
            target.SetBindingExpression(dp, be);
            be.Refresh();
            return be;
        }

        /// <summary>Binds a dependency property of an object that is no element (a transform, a brush, an attached
        /// property holder); the anchor element gives the DataContext and tells of its changes.</summary>
        internal static BindingExpression AttachAnchored(DependencyObject target, DependencyProperty dp, FrameworkElement anchor, Binding binding)
        {
            var be = new BindingExpression(target, dp, null, anchor, binding);
            target.SetBindingExpression(dp, be);
            anchor?.AddClrBinding(be);
            be.Refresh();
            return be;
        }

        /// <summary>Binds a plain property; the anchor element gives the DataContext and tells of its changes.</summary>
        internal static BindingExpression AttachClr(object target, PropertyInfo property, FrameworkElement anchor, Binding binding)
        {
            var be = new BindingExpression(target, null, property, anchor, binding);
            anchor?.AddClrBinding(be);
            be.Refresh();
            return be;
        }

        internal override void OnDataContextChanged()
        {
            if (binding.Source == null && binding.ElementName == null && binding.RelativeSource == null) Refresh();
        }

        internal override void Detach()
        {
            foreach (var u in unsubscribe) u();
            unsubscribe.Clear();
        }

        object ResolveSource()
        {
            if (binding.Source != null) return binding.Source;
            if (binding.ElementName != null) return anchor?.FindName(binding.ElementName);
            if (binding.RelativeSource != null)
                return binding.RelativeSource.Mode == RelativeSourceMode.Self ? target : (target as FrameworkElement ?? anchor)?.templatedParent;
            if (dp == FrameworkElement.DataContextProperty && target is FrameworkElement fe)
                return (fe.Parent as FrameworkElement)?.DataContext;
            return anchor?.DataContext;
        }

        internal void Refresh()
        {
            Detach();
            object source = ResolveSource();
            DataItem = source;
            string path = binding.Path?.Path;
            object value = source;
            bool ok = source != null || string.IsNullOrEmpty(path) || path == ".";
            leafOwner = null; leafName = null;
            if (source != null && !string.IsNullOrEmpty(path) && path != ".")
            {
                // Every dot splits a step, parentheses included. A path of "(Grid.Row)" becomes
                // the steps "Grid" and "Row" after trimming. Silverlight reads a parenthesized
                // step as one attached property.
                var parts = path.Split('.');
                object cur = source;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (cur == null) { ok = false; break; }
                    string name = parts[i].Trim('(', ')');
                    Subscribe(cur, name);
                    if (i == parts.Length - 1) { leafOwner = cur; leafName = name; }
                    if (!PathValue.TryGet(cur, name, out cur)) { ok = false; break; }
                }
                value = cur;
            }
            if (source == null && binding.ElementName != null && anchor != null && !anchor.isLive)
            {
                // the named element may be created later in the same XAML: try again when the anchor is shown
                anchor.Loaded += RetryOnLoaded;
            }
            Push(ok, value);
        }

        void RetryOnLoaded(object s, RoutedEventArgs e) { anchor.Loaded -= RetryOnLoaded; Refresh(); }

        void Subscribe(object owner, string name)
        {
            if (owner is INotifyPropertyChanged inpc)
            {
                PropertyChangedEventHandler h = (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Refresh();
                };
                inpc.PropertyChanged += h;
                unsubscribe.Add(() => inpc.PropertyChanged -= h);
            }
            if (owner is DependencyObject d && DependencyProperty.Lookup(owner.GetType(), name) is DependencyProperty sdp)
            {
                Action<DependencyProperty, object, object> h = (p, o, n) => { if (p == sdp) Refresh(); };
                d.EffectiveValueChanged += h;
                unsubscribe.Add(() => d.EffectiveValueChanged -= h);
            }
        }

        Type TargetType => dp?.PropertyType ?? clrProperty.PropertyType;

        void Push(bool ok, object value)
        {
            if (!ok) value = binding.FallbackValue ?? (dp != null ? dp.DefaultValue : null);
            else
            {
                if (binding.Converter != null)
                    value = binding.Converter.Convert(value, TargetType, binding.ConverterParameter, binding.ConverterCulture ?? CultureInfo.CurrentCulture);
                if (value == null && binding.TargetNullValue != null) value = binding.TargetNullValue;
                if (binding.StringFormat != null && value != null) value = string.Format(CultureInfo.CurrentCulture, binding.StringFormat.Contains("{") ? binding.StringFormat : "{0:" + binding.StringFormat + "}", value);
            }
            if (value == DependencyProperty.UnsetValue) value = dp?.DefaultValue;
            if (!Markup.XamlValues.Fits(Markup.XamlValues.Coerce(value, TargetType), TargetType))
            {
                // as in Silverlight, a value of the wrong type is a binding error: the target keeps its default
                Markup.XamlReaderCore.Warn("Binding " + binding.Path?.Path + ": a " + value.GetType().Name + " does not fit " + (dp?.ToString() ?? clrProperty.Name));
                value = dp?.DefaultValue;
            }
            updating = true;
            try
            {
                if (dp != null) ((DependencyObject)target).SetValueCore(dp, value);
                else if (clrProperty.CanWrite) clrProperty.SetValue(target, Markup.XamlValues.Coerce(value, clrProperty.PropertyType));
            }
            finally { updating = false; }
        }

        /// <summary>Two-way: writes the target's value back to the source property.</summary>
        internal override void UpdateSource()
        {
            if (updating || leafOwner == null) return;
            object v = dp != null ? ((DependencyObject)target).GetValue(dp) : clrProperty.GetValue(target);
            var pi = leafOwner.GetType().GetProperty(leafName);
            Type t = pi?.PropertyType ?? typeof(object);
            if (binding.Converter != null) v = binding.Converter.ConvertBack(v, t, binding.ConverterParameter, binding.ConverterCulture ?? CultureInfo.CurrentCulture);
            updating = true;
            try { PropertyPath.Set(leafOwner, leafName, v); }
            finally { updating = false; }
        }
    }

    /// <summary>Reads one path step: a dependency property, a CLR property or field, or an indexer ("Name[0]").</summary>
    internal static class PathValue
    {
        internal static bool TryGet(object owner, string name, out object value)
        {
            value = null;
            if (owner == null) return false;
            int br = name.IndexOf('[');
            if (br >= 0)
            {
                object baseObj = owner;
                if (br > 0 && !TryGet(owner, name.Substring(0, br), out baseObj)) return false;
                string idx = name.Substring(br + 1).TrimEnd(']');
                if (baseObj is IList list && int.TryParse(idx, out int i)) { if (i < 0 || i >= list.Count) return false; value = list[i]; return true; }
                if (baseObj is IDictionary dict) { value = dict[idx]; return true; }
                var ip = baseObj?.GetType().GetProperty("Item");
                if (ip == null) return false;
                var pt = ip.GetIndexParameters();
                value = ip.GetValue(baseObj, new[] { Convert.ChangeType(idx, pt[0].ParameterType, CultureInfo.InvariantCulture) });
                return true;
            }
            if (owner is DependencyObject d && DependencyProperty.Lookup(owner.GetType(), name) is DependencyProperty dp) { value = d.GetValue(dp); return true; }
            var pi = owner.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (pi != null && pi.GetIndexParameters().Length == 0) { value = pi.GetValue(owner); return true; }
            var fi = owner.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
            if (fi != null) { value = fi.GetValue(owner); return true; }
            return false;
        }

        internal static object Evaluate(object source, string path)
        {
            object cur = source;
            foreach (var p in path.Split('.')) if (!TryGet(cur, p, out cur)) return null;
            return cur;
        }
    }

    public class CollectionViewSource : DependencyObject
    {
        /// <summary>
        /// Source is a plain CLR property here, so no binding can target it. View hands back the
        /// source itself when it is enumerable, and null otherwise. In Silverlight, Source is a
        /// dependency property and View is an ICollectionView with a current item, sorting and
        /// grouping.
        /// </summary>
        public object Source { get; set; }
        public IEnumerable View => Source as IEnumerable;
    }
}
