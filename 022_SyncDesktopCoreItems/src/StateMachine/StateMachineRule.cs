/*
 * Holds one transition: a target ItemState and an optional predicate. A rule without a predicate
 * is unconditional, and CheckItem returns true for it without evaluating anything.
 */
namespace Sync.Desktop.Core.Items.StateMachine
{
    using System;

    using Sync.Common.Contracts;

    public sealed class StateMachineRule<TItem>
    {
        private readonly Predicate<TItem> predicate;
        private readonly ItemState resultState;

        public StateMachineRule(Predicate<TItem> predicate, ItemState resultState)
        {
            Guard.NotNull(predicate, "predicate");

            this.predicate = predicate;
            this.resultState = resultState;
        }

        /// <summary>
        /// Leaves the predicate null, and that null is what HasUnconditionalPredicate reports as
        /// unconditional.
        /// </summary>
        public StateMachineRule(ItemState resultState)
        {
            this.resultState = resultState;
        }

        public bool HasUnconditionalPredicate => this.predicate == null;

        public ItemState State => this.resultState;

        public bool CheckItem(TItem item)
        {
            return this.HasUnconditionalPredicate || this.predicate(item);
        }
    }
}
