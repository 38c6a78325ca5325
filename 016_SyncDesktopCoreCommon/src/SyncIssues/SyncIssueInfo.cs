/*
 * Holds the common description of a sync problem: its issue type, its category and, optionally,
 * the affected item. Both constructors end in the two-argument one, and every property is set only
 * there. Equality and hashing compare by value.
 */
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.SyncIssues
{
    public class SyncIssueInfo
    {
        /// <summary>
        /// Chaining to the two-argument constructor sets the type and category before the affected
        /// item is guarded and stored.
        /// </summary>
        public SyncIssueInfo(SyncIssueTypes issueType, SyncIssueCategory issueCategory, AffectedItemInfo affectedItem) : this(issueType, issueCategory)
        {
            Guard.NotNull(affectedItem, nameof(affectedItem));
            AffectedItem = affectedItem;
        }

        public SyncIssueInfo(SyncIssueTypes issueType, SyncIssueCategory issueCategory)
        {
            IssueType = issueType;
            IssueCategory = issueCategory;
        }

        public SyncIssueTypes IssueType { get; }

        public SyncIssueCategory IssueCategory { get; }

        public AffectedItemInfo AffectedItem { get; }

        public static bool operator ==(SyncIssueInfo left, SyncIssueInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SyncIssueInfo left, SyncIssueInfo right)
        {
            return !Equals(left, right);
        }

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

            // Requires the exact same runtime type, so a base instance never equals a subclass
            // instance, even with equal base fields.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((SyncIssueInfo)obj);
        }

        public override int GetHashCode()
        {
            // With a null item and enum values 2 and 1, this gives (2*397 ^ 1)*397 ^ 0 = 795*397 =
            // 315615.
            return ((int)IssueType * 397 ^ (int)IssueCategory) * 397 ^ (AffectedItem?.GetHashCode() ?? 0);
        }

        protected bool Equals(SyncIssueInfo other)
        {
            // The static Equals treats two null affected items as equal.
            return IssueType == other.IssueType && IssueCategory == other.IssueCategory && Equals(AffectedItem, other.AffectedItem);
        }
    }

}
