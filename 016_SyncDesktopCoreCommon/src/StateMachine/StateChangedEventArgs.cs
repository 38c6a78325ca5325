/*
 * Event data for a state change that wraps one StateTransition and exposes its FromState as
 * OldState and ToState as NewState.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.StateMachine
{
    public class StateChangedEventArgs<TState> : EventArgs
    {
        private readonly StateTransition<TState> transition;

        #region constructors
        public StateChangedEventArgs(StateTransition<TState> transition)
        {
            // The transition is required because both properties read through it on every access.
            Guard.NotNull(transition, "transition");

            this.transition = transition;
        }
        #endregion constructors

        #region properties

        public TState NewState => transition.ToState;

        public TState OldState => transition.FromState;

        #endregion properties
    }
}
