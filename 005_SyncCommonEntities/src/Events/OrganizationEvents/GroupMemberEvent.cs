/*
 * Organization event pairing a group identity with a member identity, both guarded as not null
 * before being stored, plus the action, date and revision kept by the base class.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Events.OrganizationEvents {
    public class GroupMemberEvent : OrganizationEvent {
        public GroupMemberEvent(GuidIdentity groupIdentity, GuidIdentity identity, ServerEventAction action, DateTime date, long revision)
            : base(action, date, revision) {
            Guard.NotNull(groupIdentity, "groupIdentity");
            Guard.NotNull(identity, "identity");

            GroupIdentity = groupIdentity;
            Identity = identity;
        }

        public GuidIdentity GroupIdentity { get; private set; }

        public GuidIdentity Identity { get; private set; }
    }
}
