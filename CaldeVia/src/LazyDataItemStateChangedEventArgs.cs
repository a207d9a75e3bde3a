using System;

namespace CaldeVia
{
    /// <summary>
    /// Provides data for the LazyDataItemStateChanged event
    /// </summary>
    public class LazyDataItemStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The old state of the lazy data item
        /// </summary>
        public LazyDataLoadState OldState { get; private set; }
        
        /// <summary>
        /// The new state of the lazy data item
        /// </summary>
        public LazyDataLoadState NewState { get; private set; }

        /// <summary>
        /// Initializes a new instance of the LazyDataItemStateChangedEventArgs class
        /// </summary>
        /// <param name="oldState">The old state of the lazy data item</param>
        /// <param name="newState">The new state of the lazy data item</param>
        public LazyDataItemStateChangedEventArgs(LazyDataLoadState oldState, LazyDataLoadState newState)
        {
            // Both states are set only here; private setters keep them unchanged while handlers
            // run, so every handler sees the same transition.
            OldState = oldState;
            NewState = newState;
        }
    }
}
