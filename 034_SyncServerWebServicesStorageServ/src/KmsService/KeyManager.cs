/*
 * Caches KMS keys by id in memory and fetches each missing one from the KMS client. The default
 * key id comes lazily from the contact service's user info and stays cached until
 * ResetDefaultKeyID clears it. GetDefaultKey chains both steps: it resolves the id, then gets the
 * key through the cache.
 */
using System.Collections.Generic;
using NLog;
using Sync.Common.Contracts;
using Sync.Server.WebServices.StorageService.Client.ContactService;

namespace Sync.Server.WebServices.StorageService.Client.KmsService
{
    public class KeyManager : IKeyManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IKmsServiceClient kmsClient;
        private readonly IContactServiceClient contactService;
        private string defaultKeyID;
        /// <summary>
        /// Guards both the lazy default-id lookup and the downloadedKeys dictionary.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly Dictionary<string, KmsKeyInfo> downloadedKeys = new Dictionary<string, KmsKeyInfo>();

        public KeyManager(IKmsServiceClient kmsServiceClient, IContactServiceClient contactService)
        {
            kmsClient = kmsServiceClient;
            this.contactService = contactService;
        }

        protected string DefaultKeyID
        {
            get
            {
                lock (syncRoot)
                {
                    // Null and empty both trigger a fresh lookup, which is why a reset to an empty
                    // string makes the next read ask the contact service again.
                    if (string.IsNullOrEmpty(defaultKeyID))
                    {
                        defaultKeyID = GetCurrentUserDefaultKeyID();
                    }
                    return defaultKeyID;
                }
            }
        }

        public KmsKeyInfo GetDefaultKey()
        {
            return GetKeyByID(DefaultKeyID);
        }

        public void ResetDefaultKeyID()
        {
            Logger.Info("Resetting default key id");
            defaultKeyID = string.Empty;
        }

        public KmsKeyInfo GetKeyByID(string id)
        {
            Guard.NotNullOrEmpty(id, "id");
            lock (syncRoot)
            {
                // A cache hit returns without any network call.
                if (downloadedKeys.ContainsKey(id))
                {
                    return downloadedKeys[id];
                }

                // The server call runs while the lock is held, so other callers of GetKeyByID or
                // DefaultKeyID wait until it returns.
                KmsKeyInfo key = GetKeyByIDFromServer(id);
                return key;
            }
        }

        protected KmsKeyInfo GetKeyByIDFromServer(string id)
        {
            var key = kmsClient.GetKeyInfoByID(id).Data;
            // A null result is not cached, so the next request for the same id goes to the server
            // again.
            if (key != null)
            {
                downloadedKeys.Add(id, key);
            }
            return key;
        }

        private string GetCurrentUserDefaultKeyID()
        {
            return contactService.GetUserInfo().DefaultKeyID;
        }
    }
}
