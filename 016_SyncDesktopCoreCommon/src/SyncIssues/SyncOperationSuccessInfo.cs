/*
 * Reports that a sync operation on an item succeeded, naming the issue type this success may have
 * cleared. It does not derive from SyncIssueInfo. Equality and hashing compare the item and that
 * type by value, so repeated reports for the same item and issue type match.
 */
namespace Sync.Desktop.Core.Common.SyncIssues
{
    public class SyncOperationSuccessInfo
    {
        public SyncOperationSuccessInfo(AffectedItemInfo affectedItemInfo, SyncIssueTypes issueTypePossiblyFixed)
        {
            this.AffectedItemInfo = affectedItemInfo;

            IssueTypePossiblyFixed = issueTypePossiblyFixed;
        }

        public AffectedItemInfo AffectedItemInfo { get; private set; }

        public SyncIssueTypes IssueTypePossiblyFixed { get; private set; }

        public static bool operator ==(SyncOperationSuccessInfo left, SyncOperationSuccessInfo right)
        {
            // Both null gives true and one null gives false; otherwise the virtual Equals(object)
            // decides.
            return Equals(left, right);
        }

        public static bool operator !=(SyncOperationSuccessInfo left, SyncOperationSuccessInfo right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return string.Format("Item: {0}, Possible fix {1}", this.AffectedItemInfo, IssueTypePossiblyFixed);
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

            // An exact type match keeps any subclass from comparing equal to a plain instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((SyncOperationSuccessInfo)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The unchecked block lets the multiply wrap instead of throwing on overflow. For
                // example, a null item and an enum value of 3 give 0*397 ^ 3 = 3.
                return ((this.AffectedItemInfo != null ? this.AffectedItemInfo.GetHashCode() : 0) * 397) ^ (int)IssueTypePossiblyFixed;
            }
        }

        protected bool Equals(SyncOperationSuccessInfo other)
        {
            // The static Equals lets two null items compare as equal.
            return Equals(this.AffectedItemInfo, other.AffectedItemInfo) && IssueTypePossiblyFixed == other.IssueTypePossiblyFixed;
        }
    }
}
