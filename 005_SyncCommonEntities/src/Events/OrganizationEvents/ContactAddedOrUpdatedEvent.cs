/*
 * Organization event carrying a contact's list info, which is guarded as not null, while the
 * action, date and revision are kept by the base class.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Organizations;

namespace Sync.Common.Entities.Events.OrganizationEvents {
    public class ContactAddedOrUpdatedEvent : OrganizationEvent {
        public ContactAddedOrUpdatedEvent(ContactListItemInfo contactInfo, ServerEventAction action, DateTime date, long revision)
            : base(action, date, revision) {
            Guard.NotNull(contactInfo, "contactInfo");

            ContactInfo = contactInfo;
        }

        public ContactListItemInfo ContactInfo { get; private set; }
    }
}
