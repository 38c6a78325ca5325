/*
 * Tests the StateMachine<T> builder and how transitions run. GetBuilder sets the initial state.
 * HasTransitionTo allows a move out of whichever state is being configured, State switches the
 * state being configured, and OnEntry gives that state an entry action. The tests cover the order
 * of state change, StateChanged event and entry action; refused transitions; and an entry action
 * that starts the next transition itself.
 */
using System.Collections.Generic;
using Sync.Desktop.Core.Common.StateMachine;
using Xunit;

namespace Sync.Tests.CoreCommon
{
    public class StateMachineTests
    {
        private enum Phase { Idle, Running, Done }

        [Fact]
        public void AllowedTransitionChangesStateRaisesEventThenRunsEntryAction()
        {
            var log = new List<string>();
            // The first HasTransitionTo applies to Idle; after State(Running), the OnEntry and the
            // second HasTransitionTo apply to Running.
            var machine = StateMachine<Phase>.GetBuilder(Phase.Idle)
                .HasTransitionTo(Phase.Running)
                .State(Phase.Running)
                .OnEntry(() => log.Add("entry"))
                .HasTransitionTo(Phase.Done)
                .Build();
            machine.StateChanged += (s, e) => log.Add(e.OldState + ">" + e.NewState);

            machine.ExecuteTransition(Phase.Running);

            Assert.Equal(Phase.Running, machine.CurrentState);
            // The log shows the state already changed and the event raised before the entry action
            // runs.
            Assert.Equal(new[] { "Idle>Running", "entry" }, log);
        }

        [Fact]
        public void RefusedTransitionKeepsStateAndRaisesNothing()
        {
            // RemoveTransitionTo withdraws the move to Done just added, so Idle may only move to
            // Running.
            var machine = StateMachine<Phase>.GetBuilder(Phase.Idle)
                .HasTransitionTo(Phase.Running)
                .HasTransitionTo(Phase.Done)
                .RemoveTransitionTo(Phase.Done)
                .Build();
            var raised = false;
            machine.StateChanged += (s, e) => raised = true;

            // The non-throwing form returns false; ExecuteTransition throws
            // InvalidTransitionException, which reports the state it could not leave.
            Assert.False(machine.ExecuteTransitionIfAllowed(Phase.Done));
            var error = Assert.Throws<InvalidTransitionException>(() => machine.ExecuteTransition(Phase.Done));

            Assert.Equal(Phase.Idle, error.FromState);
            Assert.Equal(Phase.Idle, machine.CurrentState);
            Assert.False(raised);
        }

        [Fact]
        public void EntryActionMayExecuteTheNextTransition()
        {
            // Declared as null first so the entry action lambda can capture the variable before
            // Build assigns it.
            StateMachine<Phase> machine = null;
            var states = new List<Phase>();
            machine = StateMachine<Phase>.GetBuilder(Phase.Idle)
                .HasTransitionTo(Phase.Running)
                .State(Phase.Running)
                .HasTransitionTo(Phase.Done)
                .OnEntry(() => machine.ExecuteTransition(Phase.Done))
                .Build();
            machine.StateChanged += (s, e) => states.Add(e.NewState);

            machine.ExecuteTransition(Phase.Running);

            // Running is recorded before Done because its event is raised before the entry action
            // starts the nested transition.
            Assert.Equal(new List<Phase> { Phase.Running, Phase.Done }, states);
            Assert.Equal(Phase.Done, machine.CurrentState);
        }
    }
}
