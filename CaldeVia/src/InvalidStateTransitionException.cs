/*
 * Exception carrying the state an item was in and the state it was asked to enter; the constructor
 * supplies no message of its own.
 */
using System;

namespace CaldeVia
{
    public class InvalidStateTransitionException : InvalidOperationException
    {
        public LazyDataLoadState CurrentState { get; private set; }
        public LazyDataLoadState RequestedState { get; private set; }
        public InvalidStateTransitionException(LazyDataLoadState currentState, LazyDataLoadState requestedState)
        {
            this.CurrentState = currentState;
            this.RequestedState = requestedState;
        }
    }
}
