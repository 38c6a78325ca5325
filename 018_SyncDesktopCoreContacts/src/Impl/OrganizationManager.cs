/*
 * Caches contacts in a dictionary keyed by identity, backed by a local repository, along with the
 * organization revision that the stored data matches. The revision and the dictionary are read and
 * written under lockObject, and repository calls are made inside the same lock.
 * EnsureContactsInitialized fills the cache from storage, or through LoadAllServerContacts when
 * the stored revision is 0. After that, the add, remove and revision calls write to the repository
 * first and then apply the same change in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Organizations;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Contacts.Repository;
using Sync.Server.WebServices.StorageService.Client.ContactService;

namespace Sync.Desktop.Core.Contacts.Impl
{
    public partial class OrganizationManager: Service, IOrganizationManager
    {
        private const string AnonymousUserName = "Anonymous user";
        
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IOrganizationRepository organizationRepository;
        private readonly IContactServiceClient contactServiceClient;
        /// <summary>
        /// Repository calls also run under this lock, so storage and cache updates from different
        /// callers never interleave.
        /// </summary>
        private readonly object lockObject = new object();
        private long organizationRevision;
        private Dictionary<Guid, ContactListItemInfo> contacts = new Dictionary<Guid, ContactListItemInfo>();

        public OrganizationManager(IContactServiceClient contactServiceClient,
            IOrganizationRepository organizationRepository)
        {
            Guard.NotNull(contactServiceClient, "contactServiceClient");
            Guard.NotNull(organizationRepository, "organizationRepository");

            this.contactServiceClient = contactServiceClient;
            this.organizationRepository = organizationRepository;
        }

        public long OrganizationRevision
        {
            get
            {
                lock (lockObject)
                {
                    return organizationRevision;
                }
            }
        }

        public string GetUserDisplayNameById(GuidIdentity userIdentity)
        {
            // Null identities and unknown identities both yield AnonymousUserName, never null.
            if (userIdentity == null)
                return AnonymousUserName;

            var contact = GetContactListItemInfo(userIdentity.GuidValue);
            return contact == null ? AnonymousUserName : contact.DisplayName;
        }

        public void AddOrUpdateContactInfo(ContactListItemInfo contactInfo, long revision)
        {
            lock (lockObject)
            {
                // System contacts are skipped: nothing is stored and the revision stays the same.
                if (contactInfo.Type != ContactType.System)
                {
                    // Saving first means that a rethrown repository failure leaves the cache and
                    // the revision unchanged.
                    organizationRepository.Save(contactInfo, revision);

                    contacts[contactInfo.Identity] = contactInfo;

                    organizationRevision = revision;
                }
            }
        }

        public void RemoveContact(Guid id, long revision)
        {
            lock (lockObject)
            {
                organizationRepository.Delete(id, revision);
                
                // The revision advances even when the id was never in the cache.
                organizationRevision = revision;
                if (contacts.ContainsKey(id))
                {
                    contacts.Remove(id);
                }

            }
        }

        public void ReindexContacts()
        {
            lock (lockObject)
            {
                organizationRepository.Clear();

                contacts.Clear();
                
                LoadAllServerContacts();
            }
        }

        public void EnsureContactsInitialized()
        {
            lock (lockObject)
            {
                // Any cached contact counts as initialized, so an empty cache repeats this work on
                // the next call.
                if (contacts.Count > 0)
                    return;

                organizationRevision = organizationRepository.GetOrganizationRevision();

                // GetOrganizationRevision returns 0 when the Organizations table is empty, for
                // example after Clear, so the server becomes the source instead.
                if (organizationRevision == 0)
                {
                    LoadAllServerContacts();
                    return;
                }

                // ToDictionary runs the lazy repository query to the end, and finishing the
                // enumeration also closes its reader.
                contacts = organizationRepository.GetContactList().ToDictionary(x => x.Identity, x => x);

            }
        }

        public void IncrementOrganizationRevision(long newRevision)
        {
            lock (lockObject)
            {
                // Equal revisions pass: a current 5 with a new 4 throws, while 5 with 5 rewrites
                // the stored row.
                if (newRevision < organizationRevision)
                {
                    throw new ArgumentException("New revision is less than old revision");
                }

                organizationRepository.SetOrganizationRevision(newRevision);
                organizationRevision = newRevision;
            }
        }

        private ContactListItemInfo GetContactListItemInfo(Guid id)
        {
            lock (lockObject)
            {
                if (contacts.ContainsKey(id))
                    return contacts[id];

                // Logs the warning through LogOnceEvery with a 200 ms window, then returns null.
                Logger.LogOnceEvery(TimeSpan.FromMilliseconds(200), LogLevel.Warn, "Could not find contact info for {0} in address book", id);
                return null;
            }
        }

        /// <summary>
        /// Copies a service Contact into a cache entry, taking the Guid out of its identity.
        /// </summary>
        private ContactListItemInfo ConvertContact(Contact source)
        {
            return new ContactListItemInfo(source.Identity.GuidValue, source.Type, source.Email, source.DisplayName,
                                               source.Department, source.JobTitle);
        }
    }
}
