// Stand-in for the Windows Phone 7.1 / Silverlight runtime (System.Windows.Input): gesture, manipulation,
// key and mouse event arguments. The host raises them through Microsoft.Phone.PhoneInput.
using System;
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        public GestureEventArgs() { }
        public bool Handled { get; set; }
        internal Point position;
        /// <summary>
        /// relativeTo is ignored in this stub and the stored position is always returned, unlike
        /// the runtime, which gives the point relative to the element passed in.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) => position;
    }

    public sealed class ManipulationDelta
    {
        public ManipulationDelta() { }
        public Point Translation { get; set; }
        public Point Scale { get; set; }
    }

    public sealed class ManipulationVelocities
    {
        public Point LinearVelocity { get; set; }
        public Point ExpansionVelocity { get; set; }
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public ManipulationStartedEventArgs() { }
        public Point ManipulationOrigin { get; set; }
        public UIElement ManipulationContainer { get; set; }
        public bool Handled { get; set; }
        /// <summary>
        /// Complete does nothing in this stub, whereas in the runtime it ends the manipulation so
        /// that no further delta or inertia events follow.
        /// </summary>
        public void Complete() { }
    }

    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDeltaEventArgs() { }
        public ManipulationDelta CumulativeManipulation { get; set; } = new ManipulationDelta();
        public ManipulationDelta DeltaManipulation { get; set; } = new ManipulationDelta();
        public Point ManipulationOrigin { get; set; }
        public UIElement ManipulationContainer { get; set; }
        public bool Handled { get; set; }
        public bool IsInertial { get; set; }
        /// <summary>
        /// Empty here as well, so calling it does not stop the manipulation.
        /// </summary>
        public void Complete() { }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public ManipulationCompletedEventArgs() { }
        public ManipulationDelta TotalManipulation { get; set; } = new ManipulationDelta();
        public ManipulationVelocities FinalVelocities { get; set; } = new ManipulationVelocities();
        public Point ManipulationOrigin { get; set; }
        public UIElement ManipulationContainer { get; set; }
        public bool Handled { get; set; }
        public bool IsInertial { get; set; }
    }

    public enum Key
    {
        None = 0, Back = 1, Tab = 2, Enter = 3, Shift = 4, Ctrl = 5, Alt = 6, CapsLock = 7, Escape = 8, Space = 9,
        PageUp = 10, PageDown = 11, End = 12, Home = 13, Left = 14, Up = 15, Right = 16, Down = 17, Insert = 18, Delete = 19,
        D0 = 20, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 30, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Unknown = 255
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs() { }
        public Key Key { get; set; }
        public int PlatformKeyCode { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        public MouseEventArgs() { }
        internal Point position;
        /// <summary>
        /// As in GestureEventArgs, relativeTo is ignored here.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) => position;
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public sealed class Cursor { }

    public enum InputScopeNameValue
    {
        Default = 0, Url = 1, EmailSmtpAddress = 5, Number = 29, TelephoneNumber = 32, Search = 50, Text = 49, Chat = 51, EmailNameOrAddress = 60
    }

    [ContentProperty("Names")]
    public sealed class InputScope : DependencyObject
    {
        public List<InputScopeName> Names { get; } = new List<InputScopeName>();
    }

    public sealed class InputScopeName : DependencyObject
    {
        public InputScopeName() { }
        public InputScopeName(InputScopeNameValue nameValue) { NameValue = nameValue; }
        public InputScopeNameValue NameValue { get; set; }
    }
}
