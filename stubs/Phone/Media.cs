// Stand-in for the Windows Phone 7.1 / Silverlight runtime (System.Windows.Media and Media.Animation): colours,
// brushes, transforms, the visual tree walker and storyboards (which apply their final values at once).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Numerics;
using System.Windows.Controls;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        public static bool operator ==(Color a, Color b) => a.A == b.A && a.R == b.R && a.G == b.G && a.B == b.B;
        public static bool operator !=(Color a, Color b) => !(a == b);
        public override bool Equals(object o) => o is Color c && c == this;
        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
    }

    public sealed class Colors
    {
        static Color C(uint argb) => Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        public static Color Black => C(0xFF000000);
        public static Color Blue => C(0xFF0000FF);
        public static Color Brown => C(0xFFA52A2A);
        public static Color Cyan => C(0xFF00FFFF);
        public static Color DarkGray => C(0xFFA9A9A9);
        public static Color Gray => C(0xFF808080);
        public static Color Green => C(0xFF008000);
        public static Color LightGray => C(0xFFD3D3D3);
        public static Color Magenta => C(0xFFFF00FF);
        public static Color Orange => C(0xFFFFA500);
        public static Color Purple => C(0xFF800080);
        public static Color Red => C(0xFFFF0000);
        public static Color Transparent => C(0x00FFFFFF);
        public static Color White => C(0xFFFFFFFF);
        public static Color Yellow => C(0xFFFFFF00);
    }

    public abstract class Brush : DependencyObject
    {
        public double Opacity { get; set; } = 1;
        public Transform Transform { get; set; }
        public Transform RelativeTransform { get; set; }
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
        public override string ToString() => Color.ToString();
    }

    public abstract class TileBrush : Brush
    {
        public Stretch Stretch { get; set; } = Stretch.Fill;
        public AlignmentX AlignmentX { get; set; }
        public AlignmentY AlignmentY { get; set; }
    }

    public sealed class ImageBrush : TileBrush
    {
        public ImageSource ImageSource { get; set; }
    }

    public enum AlignmentX { Left, Center, Right }
    public enum AlignmentY { Top, Center, Bottom }

    public abstract class GradientBrush : Brush
    {
        public GradientStopCollection GradientStops { get; set; } = new GradientStopCollection();
    }

    [ContentProperty("GradientStops")]
    public sealed class LinearGradientBrush : GradientBrush
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; } = new Point(1, 1);
    }

    public sealed class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public sealed class GradientStopCollection : Collection<GradientStop> { }

    public sealed class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; }
        public override string ToString() => Source;
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public abstract class ImageSource : DependencyObject { }

    public abstract class CacheMode : DependencyObject { }
    public sealed class BitmapCache : CacheMode { }

    public abstract class Projection : DependencyObject { }
    public sealed class PlaneProjection : Projection
    {
        public double RotationX { get; set; }
        public double RotationY { get; set; }
        public double RotationZ { get; set; }
        public double CenterOfRotationX { get; set; } = 0.5;
        public double CenterOfRotationY { get; set; } = 0.5;
        public double GlobalOffsetX { get; set; }
        public double GlobalOffsetY { get; set; }
        public double GlobalOffsetZ { get; set; }
        public double LocalOffsetX { get; set; }
        public double LocalOffsetY { get; set; }
    }

    public abstract class Geometry : DependencyObject { }
    public sealed class RectangleGeometry : Geometry { public Rect Rect { get; set; } }

    public abstract class GeneralTransform : DependencyObject
    {
        /// <summary>The mapping as a matrix (row vectors: a point times Value).</summary>
        internal virtual Matrix3x2 Value => Matrix3x2.Identity;
        /// <summary>
        /// Points pass through single-precision floats here, so results can differ slightly from
        /// Silverlight, which computes transforms in double.
        /// </summary>
        public Point Transform(Point point) { var v = Vector2.Transform(new Vector2((float)point.X, (float)point.Y), Value); return new Point(v.X, v.Y); }
        public bool TryTransform(Point inPoint, out Point outPoint) { outPoint = Transform(inPoint); return true; }
        internal static float Radians(double degrees) => (float)(degrees * Math.PI / 180);
        internal static Vector2 At(double x, double y) => new Vector2((float)x, (float)y);
    }

    public abstract class Transform : GeneralTransform { }
    public sealed class MatrixTransform : Transform
    {
        internal Matrix3x2 matrix = Matrix3x2.Identity;
        internal override Matrix3x2 Value => matrix;
    }

    public sealed class CompositeTransform : Transform
    {
        public CompositeTransform() { }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double SkewX { get; set; }
        public double SkewY { get; set; }
        public double Rotation { get; set; }
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
        internal override Matrix3x2 Value => Matrix3x2.CreateScale((float)ScaleX, (float)ScaleY, At(CenterX, CenterY)) * Matrix3x2.CreateSkew(Radians(SkewX), Radians(SkewY), At(CenterX, CenterY))
            * Matrix3x2.CreateRotation(Radians(Rotation), At(CenterX, CenterY)) * Matrix3x2.CreateTranslation(At(TranslateX, TranslateY));
    }

    public sealed class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        internal override Matrix3x2 Value => Matrix3x2.CreateScale((float)ScaleX, (float)ScaleY, At(CenterX, CenterY));
    }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
        internal override Matrix3x2 Value => Matrix3x2.CreateTranslation(At(X, Y));
    }

    public sealed class RotateTransform : Transform
    {
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        internal override Matrix3x2 Value => Matrix3x2.CreateRotation(Radians(Angle), At(CenterX, CenterY));
    }

    [ContentProperty("Children")]
    public sealed class TransformGroup : Transform
    {
        public Collection<Transform> Children { get; set; } = new Collection<Transform>();
        internal override Matrix3x2 Value { get { var m = Matrix3x2.Identity; foreach (var c in Children) m *= c.Value; return m; } }
    }

    /// <summary>Walks the element tree (template parts, panel children, presented content).</summary>
    public static class VisualTreeHelper
    {
        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
            => reference is UIElement ui && childIndex >= 0 && childIndex < ui.treeChildren.Count ? ui.treeChildren[childIndex] : null;

        public static int GetChildrenCount(DependencyObject reference) => reference is UIElement ui ? ui.treeChildren.Count : 0;

        public static DependencyObject GetParent(DependencyObject reference) => (reference as UIElement)?.treeParent;

        /// <summary>
        /// Always returns an empty list in this stub, unlike Silverlight, which returns the
        /// elements under the point, so hit-testing code finds nothing here.
        /// </summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree) => new List<UIElement>();
    }
}

namespace System.Windows.Media.Animation
{
    public enum FillBehavior { HoldEnd, Stop }
    public enum ClockState { Active, Filling, Stopped }

    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
        public TimeSpan? BeginTime { get; set; } = TimeSpan.Zero;
        public bool AutoReverse { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }
        public FillBehavior FillBehavior { get; set; }
        public double SpeedRatio { get; set; } = 1;
        public event EventHandler Completed;
        internal void RaiseCompleted() => Completed?.Invoke(this, EventArgs.Empty);

        /// <summary>The value this animation ends on, or DependencyProperty.UnsetValue.</summary>
        internal virtual object FinalValue(object current) => DependencyProperty.UnsetValue;
    }

    public struct RepeatBehavior
    {
        public static RepeatBehavior Forever => new RepeatBehavior { IsForever = true };
        public bool IsForever { get; private set; }
    }

    public sealed class TimelineCollection : Collection<Timeline> { }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);
        static readonly DependencyProperty TargetObjectProperty = DependencyProperty.RegisterAttached("TargetObject", typeof(DependencyObject), typeof(Storyboard), null);

        /// <summary>The element whose namescope TargetName is looked up in (the XAML root it was loaded with).</summary>
        internal FrameworkElement scope;
        readonly List<(object target, string prop, object old)> applied = new List<(object, string, object)>();

        public Storyboard() { }
        public TimelineCollection Children { get; } = new TimelineCollection();
        public ClockState GetCurrentState() => state;
        ClockState state = ClockState.Stopped;

        public static void SetTargetName(Timeline element, string name) => element.SetValue(TargetNameProperty, name);
        public static string GetTargetName(Timeline element) => (string)element.GetValue(TargetNameProperty);
        public static void SetTargetProperty(Timeline element, PropertyPath path) => element.SetValue(TargetPropertyProperty, path);
        public static PropertyPath GetTargetProperty(Timeline element) => (PropertyPath)element.GetValue(TargetPropertyProperty);
        public static void SetTarget(Timeline timeline, DependencyObject target) => timeline.SetValue(TargetObjectProperty, target);

        /// <summary>Applies every child's final value at once and queues Completed.</summary>
        public void Begin() => BeginWithin(scope);

        /// <summary>
        /// Unlike Silverlight, nothing runs over time. Duration, BeginTime, SpeedRatio,
        /// AutoReverse, RepeatBehavior and FillBehavior are all ignored, each child's final value
        /// is written at once, and Completed is queued even for RepeatBehavior.Forever, where
        /// Silverlight never raises it.
        /// </summary>
        internal void BeginWithin(FrameworkElement root)
        {
            Restore();
            // The state goes straight to Filling, whereas Silverlight reports Active while the
            // animation is running.
            state = ClockState.Filling;
            foreach (var tl in Children)
            {
                var target = tl.GetValue(TargetObjectProperty) as object;
                string name = GetTargetName(tl);
                if (target == null && name != null) target = (root ?? scope)?.FindName(name) ?? scope?.FindName(name);
                var path = GetTargetProperty(tl)?.Path;
                // A child whose target or property cannot be found is skipped silently here,
                // whereas Silverlight's Begin throws for an unresolvable TargetName or
                // TargetProperty.
                if (target == null || string.IsNullOrEmpty(path)) continue;
                if (!PropertyPath.Resolve(target, path, out var owner, out var prop)) continue;
                object cur = PropertyPath.Get(owner, prop);
                object fin = tl.FinalValue(cur);
                if (fin == DependencyProperty.UnsetValue) continue;
                applied.Add((owner, prop, cur));
                PropertyPath.Set(owner, prop, fin);
            }
            Dispatcher.BeginInvoke(() => { foreach (var tl in Children) tl.RaiseCompleted(); RaiseCompleted(); });
        }

        public void Stop() => StopWithin(null);

        internal void StopWithin(FrameworkElement root)
        {
            Restore();
            state = ClockState.Stopped;
        }

        void Restore()
        {
            for (int i = applied.Count - 1; i >= 0; i--) PropertyPath.Set(applied[i].target, applied[i].prop, applied[i].old);
            applied.Clear();
        }

        /// <summary>
        /// Pause, Resume, Seek and SkipToFill do nothing in this stub, while Silverlight's freeze
        /// or move the clock; here the values already sit at their end once Begin has run.
        /// </summary>
        public void Pause() { }
        public void Resume() { }
        public void Seek(TimeSpan offset) { }
        public void SkipToFill() { }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public DoubleAnimation() { }
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }
        public IEasingFunction EasingFunction { get; set; }
        internal override object FinalValue(object current)
        {
            if (To.HasValue) return To.Value;
            if (By.HasValue) return (From ?? (current is double d ? d : 0)) + By.Value;
            return DependencyProperty.UnsetValue;
        }
    }

    public sealed class ColorAnimation : Timeline
    {
        public Color? From { get; set; }
        public Color? To { get; set; }
        internal override object FinalValue(object current) => To.HasValue ? (object)To.Value : DependencyProperty.UnsetValue;
    }

    public sealed class PointAnimation : Timeline
    {
        public Point? From { get; set; }
        public Point? To { get; set; }
        internal override object FinalValue(object current) => To.HasValue ? (object)To.Value : DependencyProperty.UnsetValue;
    }

    public abstract class KeyFrameAnimation<TFrame> : Timeline where TFrame : KeyFrameBase
    {
        public Collection<TFrame> KeyFrames { get; } = new Collection<TFrame>();
        internal override object FinalValue(object current)
        {
            TFrame last = null;
            foreach (var k in KeyFrames) if (last == null || k.KeyTime.TimeSpan >= last.KeyTime.TimeSpan) last = k;
            return last == null ? DependencyProperty.UnsetValue : last.RawValue;
        }
    }

    [ContentProperty("KeyFrames")] public sealed class DoubleAnimationUsingKeyFrames : KeyFrameAnimation<DoubleKeyFrame> { }
    [ContentProperty("KeyFrames")] public sealed class ObjectAnimationUsingKeyFrames : KeyFrameAnimation<ObjectKeyFrame> { }
    [ContentProperty("KeyFrames")] public sealed class ColorAnimationUsingKeyFrames : KeyFrameAnimation<ColorKeyFrame> { }

    public abstract class KeyFrameBase : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        internal abstract object RawValue { get; }
    }

    public abstract class DoubleKeyFrame : KeyFrameBase { public double Value { get; set; } internal override object RawValue => Value; }
    public sealed class EasingDoubleKeyFrame : DoubleKeyFrame { public IEasingFunction EasingFunction { get; set; } }
    public sealed class LinearDoubleKeyFrame : DoubleKeyFrame { }
    public sealed class DiscreteDoubleKeyFrame : DoubleKeyFrame { }
    public sealed class SplineDoubleKeyFrame : DoubleKeyFrame { }
    public abstract class ObjectKeyFrame : KeyFrameBase { public object Value { get; set; } internal override object RawValue => Value; }
    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame { }
    public abstract class ColorKeyFrame : KeyFrameBase { public Color Value { get; set; } internal override object RawValue => Value; }
    public sealed class EasingColorKeyFrame : ColorKeyFrame { }
    public sealed class DiscreteColorKeyFrame : ColorKeyFrame { }
    public sealed class LinearColorKeyFrame : ColorKeyFrame { }

    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }
        public static KeyTime FromTimeSpan(TimeSpan timeSpan) => new KeyTime { TimeSpan = timeSpan };
        public static implicit operator KeyTime(TimeSpan t) => FromTimeSpan(t);
    }

    public interface IEasingFunction { double Ease(double normalizedTime); }
    public enum EasingMode { EaseOut, EaseIn, EaseInOut }
    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        public EasingMode EasingMode { get; set; } = EasingMode.EaseOut;
        /// <summary>
        /// Returns the time unchanged for every easing type and mode, unlike Silverlight, where
        /// each subclass applies its own curve, so CubicEase, BackEase and the rest have no effect
        /// here.
        /// </summary>
        public double Ease(double normalizedTime) => normalizedTime;
    }
    public sealed class CubicEase : EasingFunctionBase { }
    public sealed class QuadraticEase : EasingFunctionBase { }
    public sealed class ExponentialEase : EasingFunctionBase { public double Exponent { get; set; } = 2; }
    public sealed class BackEase : EasingFunctionBase { public double Amplitude { get; set; } = 1; }
    public sealed class SineEase : EasingFunctionBase { }
}

namespace System.Windows
{
    /// <summary>A property path ("Opacity", "(UIElement.RenderTransform).(CompositeTransform.TranslateY)").</summary>
    public sealed class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public PropertyPath(object parameter) { Path = parameter?.ToString(); }
        public string Path { get; }

        /// <summary>
        /// Indexed segments such as "(TransformGroup.Children)[0]" are not understood here: the
        /// bracket stays in the name, the lookup finds nothing and Resolve fails, whereas
        /// Silverlight's property paths accept indexers.
        /// </summary>
        internal static string[] Split(string path)
        {
            var parts = new List<string>();
            int depth = 0; var cur = new System.Text.StringBuilder();
            foreach (char ch in path)
            {
                if (ch == '(') { depth++; continue; }
                if (ch == ')') { depth--; continue; }
                if (ch == '.' && depth == 0) { parts.Add(cur.ToString()); cur.Clear(); continue; }
                cur.Append(ch);
            }
            parts.Add(cur.ToString());
            parts.RemoveAll(string.IsNullOrEmpty);
            // "(Owner.Prop)" segments keep only the property name
            for (int i = 0; i < parts.Count; i++) { int d = parts[i].LastIndexOf('.'); if (d >= 0) parts[i] = parts[i].Substring(d + 1); }
            return parts.ToArray();
        }

        internal static bool Resolve(object target, string path, out object owner, out string prop)
        {
            var parts = Split(path);
            owner = target; prop = null;
            if (parts.Length == 0) return false;
            for (int i = 0; i < parts.Length - 1 && owner != null; i++) owner = Get(owner, parts[i]);
            prop = parts[parts.Length - 1];
            return owner != null;
        }

        internal static object Get(object owner, string prop)
        {
            if (owner is DependencyObject d && DependencyProperty.Lookup(owner.GetType(), prop) is DependencyProperty dp) return d.GetValue(dp);
            var pi = owner.GetType().GetProperty(prop);
            return pi?.GetValue(owner);
        }

        internal static void Set(object owner, string prop, object value)
        {
            if (owner is DependencyObject d && DependencyProperty.Lookup(owner.GetType(), prop) is DependencyProperty dp) { d.SetValueCore(dp, value); return; }
            var pi = owner.GetType().GetProperty(prop);
            if (pi != null && pi.CanWrite) pi.SetValue(owner, Markup.XamlValues.Coerce(value, pi.PropertyType));
        }
    }
}
