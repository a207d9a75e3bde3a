/*
 * Contract for an item that moves between LazyDataLoadState values on request, can be paused, and
 * raises events when either changes.
 */
using System;

namespace CaldeVia
{
    public interface ILazyDataItem
    {
        void GoToState(LazyDataLoadState state);
        void Pause();
        void Unpause();
        bool IsPaused { get; }
        LazyDataLoadState CurrentState { get; }
        event EventHandler<LazyDataItemStateChangedEventArgs> CurrentStateChanged;
        event EventHandler<LazyDataItemPausedStateChangedEventArgs> PauseStateChanged;
    }
}
