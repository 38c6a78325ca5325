/*
 * Flat, read-only row for a contact list. The identity is a bare Guid, and the contact type,
 * email, name, department and job title are stored exactly as passed, with no null or empty
 * checks.
 */
using System;
using Sync.Common.Entities.Contacts;

namespace Sync.Common.Entities.Organizations
{
    public class ContactListItemInfo
    {
        public ContactListItemInfo(
            Guid identity, ContactType type, 
            string email, string displayName, string department, string jobTitle)
        {
            Identity = identity;
            Type = type;
            Email = email;
            DisplayName = displayName;
            Department = department;
            JobTitle = jobTitle;
        }

        public Guid Identity { get; private set; }
        public ContactType Type { get; private set; }
        public string Email { get; private set; }
        public string DisplayName { get; private set; }
        public string Department { get; private set; }
        public string JobTitle { get; private set; }
    }
}
