/*
 * Fetches the organization's full contact list page by page and keeps the revision from the first
 * response. It then persists the list and replaces the in-memory contacts dictionary and revision.
 */
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Organizations;

namespace Sync.Desktop.Core.Contacts.Impl
{
    public partial class OrganizationManager
    {
        private const int ContactsPageSize = 500;

        /// <summary>
        /// Reads the organization's whole contact list from the server, page by page, and stores it
        /// with the organization revision of the first page. Called under the lock.
        /// </summary>
        private void LoadAllServerContacts()
        {
            var serverContacts = new List<ContactListItemInfo>();
            long? revision = null;

            for (int pageNumber = 1; ; pageNumber++)
            {
                var response = contactServiceClient.GetContacts(new ContactQuery { PageNumber = pageNumber, PageSize = ContactsPageSize });
                if (revision == null)
                {
                    // Only the first page's revision is read. Value throws
                    // InvalidOperationException if that response has no revision.
                    revision = response.Revision.Value;
                }

                var page = response.Data.Items.ToList();
                serverContacts.AddRange(page.Select(item => ConvertContact(item.Contact)));

                // Stops on an empty page or once the pages fetched cover the reported total. For
                // example, a total of 1200 ends after page 3, since 3*500 = 1500 >= 1200.
                if (page.Count == 0 || (pageNumber * ContactsPageSize) >= response.Data.TotalItemCount)
                {
                    break;
                }
            }

            // Saved before the in-memory fields change, so a failing save leaves contacts and
            // organizationRevision as they were.
            organizationRepository.Save(serverContacts, revision.Value);

            contacts = serverContacts.ToDictionary(x => x.Identity, x => x);
            organizationRevision = revision.Value;

            Logger.Info("Loaded {0} contacts of the organization, revision {1}", contacts.Count, organizationRevision);
        }
    }
}
