/*
 * Wraps a local indexing request with the time it is scheduled to be indexed. Equality, the
 * operators and hashing all defer to the base request, so the scheduled time never affects
 * comparisons.
 */
using System;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Indexing;

namespace Sync.Desktop.Core.Indexer.Local.Impl.Requests
{
    public class ScheduledLocalIndexingRequest : LocalIndexingRequest
    {
        public ScheduledLocalIndexingRequest(LocalItemKey itemKey, TimeSpan scheduledIndexingTime, IndexingDepth indexingDepth, Action<LocalItemKey, bool> indexingCompleted = null) : base(itemKey, indexingDepth, indexingCompleted)
        {
            ScheduledIndexingTime = scheduledIndexingTime;
        }

        public TimeSpan ScheduledIndexingTime { get; private set; }
        
        public static bool operator ==(ScheduledLocalIndexingRequest left, ScheduledLocalIndexingRequest right)
        {
            // The static object.Equals returns true for two nulls and false for one null, and
            // otherwise calls the virtual Equals override below.
            return Equals(left, right);
        }

        public static bool operator !=(ScheduledLocalIndexingRequest left, ScheduledLocalIndexingRequest right)
        {
            return !Equals(left, right);
        }

        public bool Equals(ScheduledLocalIndexingRequest other)
        {
            // ScheduledIndexingTime is not compared, so two requests that differ only in time are
            // equal.
            return base.Equals(other);
        }

        #region Equals
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The as cast turns any other type into null before the call reaches the base
            // comparison.
            return Equals(obj as ScheduledLocalIndexingRequest);
        }
        
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }
}
