/*
 * Holds a current state, a set of allowed transitions and an entry action for each state. A
 * Builder from GetBuilder fills the set and the actions through a fluent chain: State picks the
 * from-state that later HasTransitionTo, RemoveTransitionTo and OnEntry calls apply to, and Build
 * hands the machine over and disables the builder. A transition checks and swaps the state under a
 * lock, then raises StateChanged and runs the entry action outside the lock.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.StateMachine
{
    /// <summary>
    /// A state machine that allows only the transitions its builder declared; it raises StateChanged
    /// and then runs the entry action of the new state.
    /// </summary>
    public class StateMachine<TState>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Guards currentState only; the transition set and entry actions can no longer change
        /// after Build, so reading them needs no lock.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly HashSet<StateTransition<TState>> transitions = new HashSet<StateTransition<TState>>();
        private readonly Dictionary<TState, Action> entryActions = new Dictionary<TState, Action>();
        private TState currentState;

        private StateMachine(TState initialState)
        {
            currentState = initialState;
        }

        public event EventHandler<StateChangedEventArgs<TState>> StateChanged;

        public TState CurrentState
        {
            get
            {
                lock (syncRoot)
                {
                    return currentState;
                }
            }
        }

        public static Builder GetBuilder(TState initialState)
        {
            return new Builder(initialState);
        }

        /// <summary>
        /// The exception names the state the machine was in when the move was refused.
        /// </summary>
        public void ExecuteTransition(TState toState)
        {
            TState fromState;
            if (!TryExecuteTransition(toState, out fromState))
            {
                throw new InvalidTransitionException(fromState, toState);
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the transition was not declared.
        /// </summary>
        public bool ExecuteTransitionIfAllowed(TState toState)
        {
            TState fromState;
            return TryExecuteTransition(toState, out fromState);
        }

        /// <summary>
        /// Checking and setting happen in one locked step: of two threads moving from the same
        /// state, the second succeeds only if its move is also allowed from the first one's target.
        /// Handlers and the entry action run after the lock is released, so they may call back into
        /// the machine, and another thread may have moved it on by then.
        /// </summary>
        private bool TryExecuteTransition(TState toState, out TState fromState)
        {
            StateTransition<TState> transition;
            lock (syncRoot)
            {
                fromState = currentState;
                transition = new StateTransition<TState>(fromState, toState);
                if (!transitions.Contains(transition))
                {
                    Logger.Debug("Transition {0} is not allowed.", transition);
                    return false;
                }

                currentState = toState;
            }

            Logger.Debug("Transition {0} executed.", transition);

            // Copied to a local so that a handler removed in between can't leave a null to call.
            var handler = StateChanged;
            if (handler != null)
            {
                handler(this, new StateChangedEventArgs<TState>(transition));
            }

            Action entryAction;
            // Looked up by the target state, so a declared self-transition reruns the entry action
            // too.
            if (entryActions.TryGetValue(toState, out entryAction))
            {
                entryAction();
            }

            return true;
        }

        public class Builder
        {
            private StateMachine<TState> stateMachine;
            /// <summary>
            /// The from-state for the next chained calls; it starts at the initial state, so
            /// transitions can be added for it before any State call.
            /// </summary>
            private TState currentState;

            internal Builder(TState initialState)
            {
                stateMachine = new StateMachine<TState>(initialState);
                currentState = initialState;
            }

            public StateMachine<TState> Build()
            {
                CheckNotBuilt();

                var result = stateMachine;
                // Clearing the reference makes each later builder call throw, so the built
                // machine's rules stay fixed.
                stateMachine = null;
                return result;
            }

            public Builder State(TState state)
            {
                CheckNotBuilt();

                currentState = state;
                return this;
            }

            public Builder HasTransitionTo(TState toState)
            {
                CheckNotBuilt();

                // Declaring the same transition twice keeps one, as StateTransition compares by
                // value.
                stateMachine.transitions.Add(new StateTransition<TState>(currentState, toState));
                return this;
            }

            public Builder RemoveTransitionTo(TState toState)
            {
                CheckNotBuilt();

                stateMachine.transitions.Remove(new StateTransition<TState>(currentState, toState));
                return this;
            }

            public Builder OnEntry(Action entryAction)
            {
                CheckNotBuilt();
                Guard.NotNull(entryAction, "entryAction");

                // A second OnEntry for the same state replaces the first.
                stateMachine.entryActions[currentState] = entryAction;
                return this;
            }

            private void CheckNotBuilt()
            {
                if (stateMachine == null)
                {
                    throw new InvalidOperationException("The state machine has already been built.");
                }
            }
        }
    }
}
