/*
 * Organization event naming the identity of a deleted contact; the identity is guarded as not
 * null, and the action, date and revision go to the base.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Events.OrganizationEvents {
    public class ContactDeletedEvent : OrganizationEvent {
        public ContactDeletedEvent(GuidIdentity identity, ServerEventAction action, DateTime date, long revision)
            : base(action, date, revision) {
            Guard.NotNull(identity, "identity");

            Identity = identity;
        }

        public GuidIdentity Identity { get; private set; }
    }
}
