/*
 * Checks, in debug builds only, that a lazily loaded item moves between load states along an
 * allowed path, and throws InvalidStateTransitionException otherwise. The allowed path is
 * Unloaded, Minimum, Loading, then Loaded or Cached; Loaded may move to Cached, Cached to
 * Reloading, and Reloading back to Loaded or Cached.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CaldeVia
{
    public static class LazyDataItemStateManagerHelper
    {
        /// <summary>
        /// Only runs in debug
        /// </summary>
        [Conditional("DEBUG")]
        public static void CheckTransition(LazyDataLoadState currentState, LazyDataLoadState requestedState)
        {
            // Same state, no problem
            if (currentState == requestedState)
                return;

            // Always allow going to Unloaded
            if (requestedState == LazyDataLoadState.Unloaded)
                return;

            // Each case names the only states the current one may move to. For example, Minimum to
            // Loaded throws, because Loading must come between them.
            switch (currentState)
            {
                case LazyDataLoadState.Unloaded:
                    if (requestedState != LazyDataLoadState.Minimum)
                    {
                        // With a debugger attached, execution stops here first, so the offending
                        // call is still on the stack before the exception unwinds it.
                        if (Debugger.IsAttached)
                            Debugger.Break();
                        throw new InvalidStateTransitionException(currentState, requestedState);
                    }
                    break;
                case LazyDataLoadState.Minimum:
                    if (requestedState != LazyDataLoadState.Loading)
                    {
                        if (Debugger.IsAttached)
                            Debugger.Break();
                        throw new InvalidStateTransitionException(currentState, requestedState);
                    }
                    break;
                // Loading may end in either Loaded or Cached, so an item can skip Loaded and go
                // straight to Cached.
                case LazyDataLoadState.Loading:
                    if (requestedState != LazyDataLoadState.Loaded && requestedState != LazyDataLoadState.Cached)
                    {
                        if (Debugger.IsAttached)
                            Debugger.Break();
                        throw new InvalidStateTransitionException(currentState, requestedState);
                    }
                    break;
                case LazyDataLoadState.Loaded:
                    if (requestedState != LazyDataLoadState.Cached)
                    {
                        if (Debugger.IsAttached)
                            Debugger.Break();
                        throw new InvalidStateTransitionException(currentState, requestedState);
                    }
                    break;
                // Cached can only be left through Reloading or Unloaded; going back to Loading or
                // Minimum throws.
                case LazyDataLoadState.Cached:
                    if (requestedState != LazyDataLoadState.Reloading)
                    {
                        if (Debugger.IsAttached)
                            Debugger.Break();
                        throw new InvalidStateTransitionException(currentState, requestedState);
                    }
                    break;
                case LazyDataLoadState.Reloading:
                    if (requestedState != LazyDataLoadState.Loaded && requestedState != LazyDataLoadState.Cached)
                    {
                        if (Debugger.IsAttached)
                            Debugger.Break();
                        throw new InvalidStateTransitionException(currentState, requestedState);
                    }
                    break;
                // A state value outside the six handled ones throws without breaking into the
                // debugger.
                default:
                    throw new InvalidOperationException("Unknown current state " + currentState);
            }
        }
    }
}
