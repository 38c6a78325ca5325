/*
 * Exception for a state machine move that is not allowed, carrying both states as plain objects so
 * any state type can be reported.
 */
using System;


namespace Sync.Desktop.Core.Common.StateMachine
{
    public class InvalidTransitionException : Exception
    {
        /// <summary>
        /// string.Format renders a null state as empty text, so a null FromState gives "Invalid
        /// state transition: [] -&gt; [X].".
        /// </summary>
        public InvalidTransitionException(object fromState, object toState)
            : base(string.Format("Invalid state transition: [{0}] -> [{1}].", fromState, toState))
        {
            FromState = fromState;
            ToState = toState;
        }

        #region properties

        public object FromState { get; private set; }
        public object ToState { get; private set; }

        #endregion

    }
}
