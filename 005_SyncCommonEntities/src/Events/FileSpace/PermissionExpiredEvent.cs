/*
 * Describes a permission that expired on a file or folder, carrying the target's entry type, the
 * permission identity, whether it was linked, the grantee and owner names and the grantee kind,
 * and compares events by all of these.
 */
using System;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class PermissionExpiredEvent : ServerFileSpaceEvent
    {
        private readonly FileSystemEntryType type;

        public PermissionExpiredEvent(ServerPath path, long revision, FileSystemEntryType targetType, Identity identity, bool isLinked = false,
            string granteeName = null, string ownerName = null, DateTime? date = null, GuidIdentity userIdentity = null, string userDisplayName = null,
            ContactType granteeType = ContactType.RegularUser)
            : base(path, revision, date, userIdentity, userDisplayName)
        {
            type = targetType;
            Identity = identity;
            IsLinked = isLinked;
            GranteeName = granteeName;
            OwnerName = ownerName;
            GranteeType = granteeType;
        }

        public override FileSystemEntryType Type { get { return type; } }
        public Identity Identity { get; private set; }
        public bool IsLinked { get; private set; }
        public string GranteeName { get; private set; }
        public string OwnerName { get; private set; }
        public ContactType GranteeType { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as PermissionExpiredEvent;
            // Because of the as cast, a null or differently typed obj gives false; names compare
            // by value, and two null names count as equal.
            return other != null && base.Equals(obj) && type == other.type && Equals(Identity, other.Identity)
                && IsLinked == other.IsLinked && GranteeName == other.GranteeName && OwnerName == other.OwnerName
                && GranteeType == other.GranteeType;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes in only the base hash, type, Identity and GranteeType, a subset of what
                // Equals compares, so equal events still hash alike; e.g. base 1, type 2, null
                // Identity 0 and GranteeType 3 give ((1*31+2)*31+0)*31+3 = 31716, and unchecked
                // lets large values wrap instead of throwing.
                int hash = base.GetHashCode();
                hash = hash * 31 + type.GetHashCode();
                hash = hash * 31 + (Identity != null ? Identity.GetHashCode() : 0);
                hash = hash * 31 + GranteeType.GetHashCode();
                return hash;
            }
        }
    }
}
