/*
 * An exception that carries a message and the ItemState it concerns.
 */
using System;

namespace Sync.Desktop.Core.Items.StateMachine
{
    public class StateMachineConsistencyException : Exception
    {
        public StateMachineConsistencyException(string message, ItemState state) : base(message)
        {
            State = state;
        }

        public ItemState State { get; private set; }
    }
}
