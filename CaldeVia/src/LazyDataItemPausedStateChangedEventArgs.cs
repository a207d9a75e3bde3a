/*
 * Carries one paused flag as event data; the constructor sets it and it cannot be changed
 * afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CaldeVia
{
    public class LazyDataItemPausedStateChangedEventArgs : EventArgs
    {
        public LazyDataItemPausedStateChangedEventArgs(bool isPaused)
        {
            IsPaused = isPaused;
        }

        public bool IsPaused { get; private set; }
    }
}
