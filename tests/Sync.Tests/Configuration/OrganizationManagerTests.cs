/*
 * Loads an organization's 750 contacts from ContactServiceStandIn through OrganizationManager into
 * an OrganizationRepository, along with the revision the server returned. A second manager is then
 * built on a server with no contacts. It must read no pages and still answer revision and
 * display-name lookups from what the first run stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Paging;
using Sync.Common.Entities.Users;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Contacts.Impl;
using Sync.Desktop.Core.Contacts.Repository.Impl;
using Sync.Server.WebServices.StorageService.Client.Common;
using Sync.Server.WebServices.StorageService.Client.ContactService;
using Xunit;

namespace Sync.Tests.Configuration
{
    /// <summary>
    /// The organization manager over the Organization.db store: the organization's contacts, read from the
    /// contact service page by page, stored with the organization revision and read back by the next run.
    /// </summary>
    public class OrganizationManagerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "config-organization-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// 750 contacts, numbered 1 to 750 in their e-mail and display names, so a name lookup
        /// shows which contact came back.
        /// </summary>
        private readonly List<User> serverContacts = Enumerable.Range(1, 750)
            .Select(i => new User(new GuidIdentity(Guid.NewGuid()), "user" + i + "@example.com", "User " + i, ContactType.RegularUser, "Sales", "Seller"))
            .ToList();

        [Fact]
        public void ContactsLoadedFromServer_AreStored_AndReadByTheNextRun()
        {
            var configurationManager = TestConfigurations.SignedIn(folder);
            var server = new ContactServiceStandIn(serverContacts, 42);
            var first = new OrganizationManager(server, StartRepository(configurationManager));

            first.EnsureContactsInitialized();

            // Reading all 750 contacts in two pages means the manager asks for pages of at least
            // 375 and fewer than 750 contacts.
            Assert.Equal(2, server.PagesRead);
            Assert.Equal(42, first.OrganizationRevision);
            // The last contact, found by name, shows the second page was stored too.
            Assert.Equal("User 750", first.GetUserDisplayNameById(serverContacts[749].Identity));

            var offline = new ContactServiceStandIn(new List<User>(), 0);
            var next = new OrganizationManager(offline, StartRepository(configurationManager));
            next.EnsureContactsInitialized();

            // Zero pages read means the contacts came from the store, not from the server.
            Assert.Equal(0, offline.PagesRead);
            Assert.Equal(42, next.OrganizationRevision);
            Assert.Equal("User 1", next.GetUserDisplayNameById(serverContacts[0].Identity));
            // An identity that is not in the store gets the fixed text "Anonymous user".
            Assert.Equal("Anonymous user", next.GetUserDisplayNameById(new GuidIdentity(Guid.NewGuid())));
        }

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// A new repository is started over the same signed-in configuration each time, so the
        /// second manager reads what the first wrote.
        /// </summary>
        private static OrganizationRepository StartRepository(Sync.Desktop.Core.Configuration.IConfigurationManager configurationManager)
        {
            var repository = new OrganizationRepository(configurationManager, new DbConnectionFactory());
            repository.Start();
            return repository;
        }

        /// <summary>Serves the organization's contact list in pages, with the organization revision.</summary>
        private sealed class ContactServiceStandIn : IContactServiceClient
        {
            private readonly List<User> contacts;
            private readonly long revision;

            public ContactServiceStandIn(List<User> contacts, long revision)
            {
                this.contacts = contacts;
                this.revision = revision;
            }

            /// <summary>
            /// Counts GetContacts calls so the test can tell server reads from store reads.
            /// </summary>
            public int PagesRead { get; private set; }

            /// <summary>
            /// Page numbers start at 1. With a page size of 500, page 2 skips 500 and returns the
            /// last 250. Every reply carries the given revision and the full count of 750.
            /// </summary>
            public ServerResponse<QueryResults<ContactWithPermissionLevel>> GetContacts(ContactQuery query)
            {
                PagesRead++;
                var page = contacts.Skip((query.PageNumber - 1) * query.PageSize).Take(query.PageSize)
                    .Select(contact => ContactWithPermissionLevel.GetBuilder().WithContact(contact).Build());
                return new ServerResponse<QueryResults<ContactWithPermissionLevel>>(revision, new QueryResults<ContactWithPermissionLevel>(page.ToList(), contacts.Count));
            }

            /// <summary>
            /// Only GetContacts is needed by these tests. The other members throw, so a call to
            /// them fails the test.
            /// </summary>
            public UserInfo GetUserInfo() => throw new NotSupportedException();
            public ServerResponse PatchUserDetails(Identity userIdentity, UserDetails userdetails) => throw new NotSupportedException();
            public ServerResponse PatchUser(Identity userIdentity, string email, string displayName) => throw new NotSupportedException();
            public ServerResponse RegisterExternalUserDetails(Identity userIdentity, ExternalUserDetails userdetails) => throw new NotSupportedException();
            public ServerResponse<Contact> GetContact(Identity contactIdentity) => throw new NotSupportedException();
        }
    }
}
