/*
 * Describes a folder-mapping policy that could not be accepted, as a one-time
 * PolicyAcceptanceFailed issue with no affected item. It adds the local path, the reason and the
 * top-level folder name, and extends the base class's equality and hashing with them, so two
 * failures match only when every value agrees.
 */
using Sync.Desktop.Core.Application.Entities;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Common.SyncIssues
{
    public class PolicyAcceptanceFailureInfo : SyncIssueInfo
    {
        /// <summary>
        /// Uses the base constructor without an affected item, so AffectedItem stays null on every
        /// instance and the three extra values are what tell failures apart.
        /// </summary>
        public PolicyAcceptanceFailureInfo(CouldNotCreateMappingReason reason, TopLevelFoldersName topLevelFoldersName,
            string localPathString) :
            base(SyncIssueTypes.PolicyAcceptanceFailed, SyncIssueCategory.OneTime)
        {
            LocalPathString = localPathString;
            Reason = reason;
            TopLevelFoldersName = topLevelFoldersName;
        }

         public string LocalPathString { get; private set; }

         public CouldNotCreateMappingReason Reason { get; private set; }

         public TopLevelFoldersName TopLevelFoldersName { get; private set; }

        public static bool operator ==(PolicyAcceptanceFailureInfo left, PolicyAcceptanceFailureInfo right)
        {
            // The static object.Equals returns true for two nulls and false for one null;
            // otherwise the virtual Equals(object) below decides.
            return Equals(left, right);
        }

        public static bool operator !=(PolicyAcceptanceFailureInfo left, PolicyAcceptanceFailureInfo right)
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

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((PolicyAcceptanceFailureInfo)obj);
        }

        public override int GetHashCode()
        {
            // Folds the base hash with each field by multiplying by 397 and XOR-ing; a null path
            // contributes 0, matching the null-safe string comparison in Equals.
            return ((base.GetHashCode() * 397 ^ (LocalPathString != null ? LocalPathString.GetHashCode() : 0)) * 397 ^ (int)Reason) * 397 ^ (int)TopLevelFoldersName;
        }

        protected bool Equals(PolicyAcceptanceFailureInfo other)
        {
            return base.Equals(other) && string.Equals(LocalPathString, other.LocalPathString) && Reason == other.Reason && TopLevelFoldersName == other.TopLevelFoldersName;
        }
    }
}
