/*
 * Moves an item through states using rules and allowed transitions that are registered through the
 * nested Builder and checked once when it builds. The next state is chosen by the first rule of
 * the current state whose check passes. Moving there runs the old state's exit action, stores the
 * new state, copies that state's attributes onto the item, runs the entry action and then
 * evaluates the new state's rules, so one call can chain through several states. Activity
 * completion moves the item to the default state without the exit action or the allowed-transition
 * check.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using NLog;
using NLog.Fluent;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Common.StateMachine;
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Events;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Impl.Entities;
using System.Linq;
using Sync.Desktop.Core.Items.Impl.Services;

namespace Sync.Desktop.Core.Items.StateMachine
{
    internal class ItemStateMachine<TItem> where TItem : class, IInternalItem
    {
        /// <summary>
        /// Raised from UpdateItem when the entered state declares a sync issue type, carrying that
        /// type and the item's local and server paths.
        /// </summary>
        public event EventHandler<SyncIssuesReportedEventArgs> SyncIssuesReported;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each successful transition chain ends with a call to this manager, so it recalculates
        /// the item's processing state once the chain stops.
        /// </summary>
        private readonly ItemProcessingManager itemProcessingManager;
        private readonly Dictionary<ItemState, Action<TItem>> entryActions = new Dictionary<ItemState, Action<TItem>>();
        private readonly Dictionary<ItemState, Action<TItem>> exitActions = new Dictionary<ItemState, Action<TItem>>();
        /// <summary>
        /// Pairs of from and to states that ExecuteTransitionIfAllowed accepts; the Builder adds
        /// rule destinations here too, and the default state is accepted from anywhere without an
        /// entry.
        /// </summary>
        private readonly HashSet<StateTransition<ItemState>> transitions = new HashSet<StateTransition<ItemState>>();
        /// <summary>
        /// Rules per source state, kept in the order they were added; order matters because
        /// evaluation stops at the first rule that matches.
        /// </summary>
        private readonly Dictionary<ItemState, IList<StateMachineRule<TItem>>> rules = new Dictionary<ItemState, IList<StateMachineRule<TItem>>>();

        private Action<TItem, ItemActivityCompletionInfo> activityCompletionAction;
        /// <summary>
        /// Null until MakeCurrentStateDefault is called; CompleteActivity requires it, and
        /// IsTransitionAllowed lets any state move to it.
        /// </summary>
        private ItemState? defaultState;

        public static Builder GetBuilder(ItemState initialState, ItemProcessingManager itemProcessingManager)
        {
            return new Builder(initialState, itemProcessingManager);
        }

        /// <summary>
        /// Wraps an existing machine so more states, rules and actions can be added to it; the
        /// builder's current state is the enum's default value until State is called.
        /// </summary>
        public static Builder GetBuilder(ItemStateMachine<TItem> stateMachine)
        {
            return new Builder(stateMachine);
        }

        private ItemStateMachine(ItemProcessingManager itemProcessingManager)
        {
            Guard.NotNull(itemProcessingManager, "itemProcessingManager");

            this.itemProcessingManager = itemProcessingManager;
        }

        public void ExecuteTransition(TItem item)
        {
            var currentState = item.State;
            // The current state must have a rules entry, otherwise this lookup throws
            // KeyNotFoundException.
            var applicableRules = rules[currentState];
            StateMachineRule<TItem> applicableRule = null;

            // Example: with rules [p1 to B, p2 to C, unconditional to D] and only p2 true for the
            // item, p1 fails, p2 matches and the loop stops, so the item goes to C and D is never
            // considered.
            for (var index = 0; index < applicableRules.Count; index++)
            {
                var rule = applicableRules[index];
                if (rule.CheckItem(item))
                {
                    applicableRule = rule;
                    break;
                }
            }

            // When nothing matched, the item keeps its state and only its processing state is
            // recalculated.
            if (applicableRule == null)
            {
                itemProcessingManager.CalculateItemProcessingState(item);
                return;
            }

            // The Builder registers rule destinations as allowed transitions, so this passes the
            // check; a disallowed destination throws InvalidTransitionException.
            ExecuteTransition(item, applicableRule.State);
        }

        public void ExecuteTransition(TItem item, ItemState toState)
        {
            // Strict variant: a refused move becomes an InvalidTransitionException carrying both
            // states instead of a false result.
            if (!ExecuteTransitionIfAllowed(item, toState))
            {
                throw new InvalidTransitionException(item.State, toState);
            }
        }

        public bool ExecuteTransitionIfAllowed(TItem item, ItemState toState)
        {
            Guard.NotNull(item, "item");
            
            var fromState = item.State;
            var transition = new StateTransition<ItemState>(fromState, toState);

            // A refused transition leaves the item untouched: no actions run, no state or
            // attributes change, and the processing manager is not called.
            if (!IsTransitionAllowed(transition))
            {
                // Refused self-transitions are not logged, which keeps repeated attempts to stay
                // in the same state out of the debug log.
                if (fromState != toState && Logger.IsDebugEnabled)
                {
                    Logger.Debug("Transition from {0} to {1} is not allowed.", fromState, toState);
                }
                return false;
            }

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace("Transition from {0} to {1} executed for {2} '{3}'.", fromState, toState, item.ID, item.EffectiveServerPath);
            }

            // The exit action runs while item.State still holds the old state, so it sees the item
            // before the change.
            var exitAction = exitActions.GetValueOrDefault(fromState);
            if (exitAction != null)
            {
                exitAction(item);
            }

            // State is written before UpdateItem and the entry action, so both work against the
            // new state.
            item.State = toState;
            UpdateItem(item, toState);

            var entryAction = entryActions.GetValueOrDefault(toState);
            if (entryAction != null)
            {
                entryAction(item);
            }

            // Entering a state that has rules evaluates them immediately, so a chain A to B to C
            // happens in one call, and only the call that ends the chain recalculates the
            // processing state.
            if (rules.ContainsKey(toState) && rules[toState].Count > 0)
            {
                ExecuteTransition(item);
            }
            else
            {
                itemProcessingManager.CalculateItemProcessingState(item);
            }

            return true;
        }

        public void CompleteActivity(
            TItem item,
            ItemActivityCompletionInfo completionInfo)
        {
            Guard.NotNull(item, "item");
            // Activity completion has no target of its own and always returns the item to the
            // default state, so MakeCurrentStateDefault must have been called while building.
            Guard.Assert(defaultState.HasValue, "defaultState != null");

            var fromState = item.State;
            var toState = defaultState.Value;

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace("Transition from {0} to {1} for '{2}' executed by {3} completion.", fromState, toState, item.EffectiveServerPath, completionInfo.ActivityType);
            }

            // This takes the place of the old state's exit action, which is not run here; the
            // allowed-transition check is skipped as well, though the default state would pass it
            // anyway.
            if (activityCompletionAction != null)
            {
                activityCompletionAction(item, completionInfo);
            }

            item.State = toState;
            UpdateItem(item, toState);

            var entryAction = entryActions.GetValueOrDefault(toState);
            if (entryAction != null)
            {
                entryAction(item);
            }

            if (rules.ContainsKey(toState) && rules[toState].Count > 0)
            {
                ExecuteTransition(item);
            }
            else
            {
                itemProcessingManager.CalculateItemProcessingState(item);
            }
        }

        private void UpdateItem(TItem item, ItemState toState)
        {
            // Each attribute is applied only if the state defines it, so the item properties a
            // state says nothing about stay unchanged.
            var itemStateDetails = ItemStateHelper.GetAttributesOfItemState(toState);

            if (itemStateDetails.HasNeedSync)
                item.NeedsSync = itemStateDetails.NeedSync;

            if (itemStateDetails.HasWasSynced)
                item.WasSynced = itemStateDetails.WasSynced;

            if (itemStateDetails.HasShouldBeRemoved)
                item.SetRemovalState(itemStateDetails.ShouldBeRemoved);

            if (itemStateDetails.HasUnsyncInProcess)
                item.UnsyncInProcess = itemStateDetails.UnsyncInProcess;

            if (itemStateDetails.HasNotifyLinkedFolderShouldBeUnlinked)
            {
                // Only linked folders react to this attribute; other item types ignore it through
                // the null-conditional call.
                var linkedFolder = item as IInternalLinkedFolder;
                linkedFolder?.NotifyChildrenLinkedFolderShouldBeUnlinked(itemStateDetails.NotifyLinkedFolderShouldBeUnlinked);
            }

            if (itemStateDetails.HasLocalVersionDeletableState)
                item.LocalVersionDeletableState = itemStateDetails.LocalVersionDeletableState;

            if (itemStateDetails.HasServerVersionDeletableState)
                item.ServerVersionDeletableState = itemStateDetails.ServerVersionDeletableState;

            if (itemStateDetails.HasItemVersionProtectedFromDeletion)
                item.SetVersionProtectedFromDeletionWithNotify(itemStateDetails.ItemVersionProtectedFromDeletion);

            // Raised after all other attributes are applied, so handlers see the item with its new
            // flags.
            if (itemStateDetails.HasReportedSyncIssueType)
                this.RaiseEvent(SyncIssuesReported, new SyncIssuesReportedEventArgs(itemStateDetails.ReportedSyncIssueType, new AffectedItemInfo(item.PathMapping.LocalPath, item.PathMapping.ServerPath)));
        }

        private void AddTransition(StateTransition<ItemState> transition)
        {
            transitions.Add(transition);
        }

        /// <summary>
        /// Creates the list for the source state on first use and then appends, so a state's rules
        /// keep the order of the builder calls.
        /// </summary>
        private void AddTransitionRule(Predicate<TItem> predicate, ItemState sourceState, ItemState destinationState)
        {
            if (!rules.ContainsKey(sourceState))
            {
                rules.Add(sourceState, new List<StateMachineRule<TItem>>());
            }
            rules[sourceState].Add(new StateMachineRule<TItem>(predicate, destinationState));
        }

        private void AddUnconditionalTransitionRule(ItemState sourceState, ItemState destinationState)
        {
            if (!rules.ContainsKey(sourceState))
            {
                rules.Add(sourceState, new List<StateMachineRule<TItem>>());
            }
            rules[sourceState].Add(new StateMachineRule<TItem>(destinationState));
        }

        private bool IsTransitionAllowed(StateTransition<ItemState> transition)
        {
            // When defaultState is null the lifted comparison is false, so only registered
            // transitions are allowed.
            return transition.ToState == defaultState || transitions.Contains(transition);
        }

        private void SetEntryAction(ItemState state, Action<TItem> entryAction)
        {
            // Indexer assignment keeps one action per state; a later OnEntry for the same state
            // replaces the earlier one.
            entryActions[state] = entryAction;
        }

        private void SetExitAction(ItemState state, Action<TItem> exitAction)
        {
            exitActions[state] = exitAction;
        }

        private void SetActivityCompletionAction(Action<TItem, ItemActivityCompletionInfo> exitFinalStateAction)
        {
            activityCompletionAction = exitFinalStateAction;
        }

        private void SetDefaultState(ItemState currentState)
        {
            defaultState = currentState;
        }

        /// <summary>
        /// Validates each state that has rules: a non-final state needs exactly one unconditional
        /// rule, and it must be the last one; a final state may have no unconditional rule at all.
        /// States without any rules are not checked.
        /// </summary>
        private void CheckTransitions()
        {
            foreach (var state in rules.Keys)
            {
                var stateAttribute = ItemStateHelper.GetAttributesOfItemState(state);
                var stateRules = rules[state];
               
                if (!stateAttribute.IsFinal)
                {
                    // Example: rules [p1 to B, unconditional to C] pass; [unconditional to C, p1
                    // to B] fail because the last rule is conditional; two unconditional rules
                    // fail the count test.
                    if (stateRules.Count(sr => sr.HasUnconditionalPredicate) != 1 || !stateRules.Last().HasUnconditionalPredicate)
                    {
                        throw new StateMachineConsistencyException(string.Format("Inconsistency for state {0}", state), state);
                    }
                }
                else if (stateRules.Any(sr => sr.HasUnconditionalPredicate))
                {
                    throw new StateMachineConsistencyException(string.Format("Inconsistency for state {0}", state), state);
                }
            }
        }

        /// <summary>
        /// Fluent builder with a current-state cursor: State moves the cursor, and the other calls
        /// attach transitions, rules or actions to the state under it.
        /// </summary>
        public class Builder
        {
            private ItemState currentState;
            private ItemStateMachine<TItem> stateMachine;

            public Builder(ItemState initialState, ItemProcessingManager itemProcessingManager)
            {
                stateMachine = new ItemStateMachine<TItem>(itemProcessingManager);

                currentState = initialState;
            }

            public Builder(ItemStateMachine<TItem> stateMachine)
            {
                this.stateMachine = stateMachine;
            }

            /// <summary>
            /// Runs the consistency check, then drops the reference so any later guarded call on
            /// this builder throws InvalidOperationException; if the check throws, the reference is
            /// kept.
            /// </summary>
            public ItemStateMachine<TItem> Build()
            {
                CheckNotBuilt(); 
                
                ItemStateMachine<TItem> result = stateMachine;
                result.CheckTransitions();
                stateMachine = null;
                return result;
            }

            /// <summary>
            /// Allows an explicit ExecuteTransition from the current state to toState without
            /// adding any rule.
            /// </summary>
            public Builder HasTransitionTo(ItemState toState)
            {
                CheckNotBuilt();
                
                stateMachine.AddTransition(new StateTransition<ItemState>(currentState, toState));

                return this;
            }

            /// <summary>
            /// Registers both the rule and the matching allowed transition, so the rule's
            /// destination passes IsTransitionAllowed.
            /// </summary>
            public Builder AddTransitionRule(Predicate<TItem> predicate, ItemState toState)
            {
                CheckNotBuilt();

                stateMachine.AddTransitionRule(predicate, currentState, toState);
                stateMachine.AddTransition(new StateTransition<ItemState>(currentState, toState));

                return this;
            }

            public Builder AddUnconditionalTransitionRule(ItemState toState)
            {
                CheckNotBuilt();

                stateMachine.AddUnconditionalTransitionRule(currentState, toState);
                stateMachine.AddTransition(new StateTransition<ItemState>(currentState, toState));

                return this;
            }

            public Builder OnEntry(Action<TItem> entryAction)
            {
                CheckNotBuilt();
                
                stateMachine.SetEntryAction(currentState, entryAction);

                return this;
            }

            public Builder OnExit(Action<TItem> exitAction)
            {
                CheckNotBuilt();

                stateMachine.SetExitAction(currentState, exitAction);

                return this;
            }

            /// <summary>
            /// A single action for the whole machine, not one per state; each call replaces the
            /// previous one.
            /// </summary>
            public Builder OnActivityCompleted(Action<TItem, ItemActivityCompletionInfo> exitFinalStateAction)
            {
                CheckNotBuilt();

                stateMachine.SetActivityCompletionAction(exitFinalStateAction);

                return this;
            }

            public Builder State(ItemState state)
            {
                CheckNotBuilt();
                
                currentState = state;

                return this;
            }

            public Builder MakeCurrentStateDefault()
            {
                stateMachine.SetDefaultState(currentState);

                return this;
            }

            private void CheckNotBuilt()
            {
                if (stateMachine == null)
                {
                    throw new InvalidOperationException();
                }
            }
        }
    }
}
