/*
 * Lets builders of ApplicationStateInfo state machines take an ApplicationState and an optional
 * ApplicationSubstate directly. Each method wraps the pair in a new ApplicationStateInfo and
 * passes it to the builder's own method of the same name. Each returns what that call returns, so
 * calls can be chained.
 */
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.StateMachine;
using System;

namespace Sync.Desktop.Core.Application.StateMachine
{
    public static class StateMachineBuilderExtensions
    {
        /// <summary>
        /// Leaving out the substate passes ApplicationSubstate.None.
        /// </summary>
        public static StateMachine<ApplicationStateInfo>.Builder State(this StateMachine<ApplicationStateInfo>.Builder builder, ApplicationState initialState, ApplicationSubstate initialSubstate = ApplicationSubstate.None)
        {
            return builder.State(new ApplicationStateInfo(initialState, initialSubstate));
        }

        public static StateMachine<ApplicationStateInfo>.Builder HasTransitionTo(this StateMachine<ApplicationStateInfo>.Builder builder, ApplicationState toState, ApplicationSubstate toSubstate = ApplicationSubstate.None)
        {
            return builder.HasTransitionTo(new ApplicationStateInfo(toState, toSubstate));
        }

        public static StateMachine<ApplicationStateInfo>.Builder RemoveTransitionTo(this StateMachine<ApplicationStateInfo>.Builder builder, ApplicationState toState, ApplicationSubstate toSubstate = ApplicationSubstate.None)
        {
           return builder.RemoveTransitionTo(new ApplicationStateInfo(toState, toSubstate));
        }

        /// <summary>
        /// State is called first, so OnEntry runs on the builder that State returns for this state.
        /// </summary>
        public static StateMachine<ApplicationStateInfo>.Builder SetActionOnStateEntry(this StateMachine<ApplicationStateInfo>.Builder builder, ApplicationState toState, ApplicationSubstate toSubstate, Action action)
        {
            return builder.State(new ApplicationStateInfo(toState, toSubstate)).OnEntry(action);
        }

        /// <summary>
        /// Overload for states without a substate: forwards ApplicationSubstate.None to the
        /// overload above.
        /// </summary>
        public static StateMachine<ApplicationStateInfo>.Builder SetActionOnStateEntry(this StateMachine<ApplicationStateInfo>.Builder builder, ApplicationState toState, Action action)
        {
            return SetActionOnStateEntry(builder, toState, ApplicationSubstate.None, action);
        }
    }
}
