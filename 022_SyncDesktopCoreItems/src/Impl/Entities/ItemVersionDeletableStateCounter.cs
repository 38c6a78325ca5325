/*
 * Counts how many items are in each of the three ItemVersionDeletableState values, so Has and All
 * answer with a few comparisons instead of by scanning items. Add, Remove and Update keep the
 * three totals in step, and Reset zeroes them. Any other enum value makes every method except
 * Reset throw ArgumentOutOfRangeException.
 */
using System;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Impl.Services;
using Sync.Common.Utils;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal sealed class ItemVersionDeletableStateCounter : IValueCounter<ItemVersionDeletableState>
    {
        /// <summary>
        /// Each count must stay non-negative. Remove asserts this after every decrement.
        /// </summary>
        private int cannotDeleteCount;
        private int canDeleteCount;
        private int undeterminedCount;

        public bool Has(ItemVersionDeletableState value)
        {
            switch (value)
            {
                case ItemVersionDeletableState.CannotDelete:
                    return cannotDeleteCount > 0;
                case ItemVersionDeletableState.CanDelete:
                    return canDeleteCount > 0;
                case ItemVersionDeletableState.Undetermined:
                    return undeterminedCount > 0;
                default:
                    throw new ArgumentOutOfRangeException("value", String.Format("Value '{0}' is not supported", value));    
            }
        }

        /// <summary>
        /// The &gt;= 0 term is always true while the counts stay non-negative, so each case only
        /// checks that the other two counts are zero. An empty counter is therefore "all" of every
        /// state. Counts (2, 0, 0) give true for All(CannotDelete) and false for All(CanDelete).
        /// </summary>
        public bool All(ItemVersionDeletableState value)
        {
            switch (value)
            {
                case ItemVersionDeletableState.CannotDelete:
                    return cannotDeleteCount >= 0 && canDeleteCount == 0 && undeterminedCount == 0;
                case ItemVersionDeletableState.CanDelete:
                    return cannotDeleteCount == 0 && canDeleteCount >= 0 && undeterminedCount == 0;
                case ItemVersionDeletableState.Undetermined:
                    return cannotDeleteCount == 0 && canDeleteCount == 0 && undeterminedCount >= 0;
                default:
                    throw new ArgumentOutOfRangeException("value", String.Format("Value '{0}' is not supported", value));    
            }
        }

        public void Add(ItemVersionDeletableState value)
        {
            switch (value)
            {
                case ItemVersionDeletableState.CannotDelete:
                    cannotDeleteCount++;
                    break;
                case ItemVersionDeletableState.CanDelete:
                    canDeleteCount++;
                    break;
                case ItemVersionDeletableState.Undetermined:
                    undeterminedCount++;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("value", String.Format("Value '{0}' is not supported", value));
            }
        }

        /// <summary>
        /// Remove runs before Add. An unsupported newValue therefore throws after the old value's
        /// count has already been decremented.
        /// </summary>
        public void Update(ItemVersionDeletableState oldValue, ItemVersionDeletableState newValue)
        {
            Remove(oldValue);
            Add(newValue);
        }

        public void Remove(ItemVersionDeletableState value)
        {
            switch (value)
            {
                case ItemVersionDeletableState.CannotDelete:
                    cannotDeleteCount--;
                    break;
                case ItemVersionDeletableState.CanDelete:
                    canDeleteCount--;
                    break;
                case ItemVersionDeletableState.Undetermined:
                    undeterminedCount--;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("value", String.Format("Value '{0}' is not supported", value));
            }

            // Removing a value that was never added drives its count to -1 and trips the matching
            // assert.
            Guard.Assert(cannotDeleteCount >= 0, "cannotDeleteCount >= 0");
            Guard.Assert(canDeleteCount >= 0, "canDeleteCount >= 0");
            Guard.Assert(undeterminedCount >= 0, "undeterminedCount >= 0");
        }

        public void Reset()
        {
            cannotDeleteCount = 0;
            canDeleteCount = 0;
            undeterminedCount = 0;
        }
    }
}
