/*
 * Declares the contract for the in-memory contact cache and its revision number: display-name
 * lookup, adding, updating and removing one contact with a revision, full reload, lazy
 * initialization and advancing the revision.
 */
using System;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Organizations;

namespace Sync.Desktop.Core.Contacts
{
    public interface IOrganizationManager
    {
        /// <summary>
        /// Current version of all contacts.
        /// </summary>
        long OrganizationRevision { get; }

        string GetUserDisplayNameById(GuidIdentity userIdentity);
        void AddOrUpdateContactInfo(ContactListItemInfo contactInfo, long revision);
        void RemoveContact(Guid id, long revision);
        void ReindexContacts();
        void EnsureContactsInitialized();
        void IncrementOrganizationRevision(long newRevision);
    }
}
