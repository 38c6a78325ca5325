/*
 * Persists contacts and the single organization revision: read all contacts, read the revision,
 * save one or many contacts with a revision, delete one contact, set only the revision, or wipe
 * everything.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Entities.Organizations;

namespace Sync.Desktop.Core.Contacts.Repository
{
    public interface IOrganizationRepository
    {
        IEnumerable<ContactListItemInfo> GetContactList();
        long GetOrganizationRevision();
        void Save(List<ContactListItemInfo> contactList, long revision);
        void Save(ContactListItemInfo contactListItem, long revision);
        void Delete(Guid id, long revision);
        void SetOrganizationRevision(long revision);
        void Clear();
    }
}
