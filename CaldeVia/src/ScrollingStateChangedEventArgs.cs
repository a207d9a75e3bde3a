/*
 * Event data holding the previous and the new boolean value of a change, both set once in the
 * constructor because their setters are private.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace CaldeVia
{
    public class ScrollingStateChangedEventArgs : EventArgs
    {
        public bool OldValue { get; private set; }
        public bool NewValue { get; private set; }
        public ScrollingStateChangedEventArgs(bool oldValue, bool newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
