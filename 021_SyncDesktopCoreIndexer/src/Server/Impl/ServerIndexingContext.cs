/*
 * Bundles the services used by server indexing with a lock-guarded list of folder paths marked for
 * full reindexing. ForceFullReindexing adds a path, ShouldReindexFolder checks for it,
 * GetFoldersToReindex returns a copy of the list and MarkFolderAsIndexed removes a path.
 * ServerIndexer creates one instance and shares it among its event processors and subtasks.
 */
using System.Collections.Generic;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items;
using Sync.Common.Entities.FileSystem;
using Sync.Common.ServiceClients.Metadata;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using Sync.Common.Contracts;


namespace Sync.Desktop.Core.Indexer.Server.Impl
{
    public class ServerIndexingContext
    {
        /// <summary>
        /// Used as a set: ForceFullReindexing never inserts a path already present by ServerPath
        /// equality, so one Remove clears it; the list itself is the lock object.
        /// </summary>
        private readonly List<ServerPath> foldersToReindex;

        public ServerIndexingContext(IItemManager itemManager, IMetadataServiceClient metadataServiceClient, IStorageServiceClient storageServiceClient, ITimeService timeService, IConfigurationManager configurationManager, IClientCommandProcessor clientCommandProcessor)
        {
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(metadataServiceClient, "metadataServiceClient");
            Guard.NotNull(storageServiceClient, "storageServiceClient");
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(clientCommandProcessor, "clientCommandProcessor");

            ItemManager = itemManager;
            MetadataServiceClient = metadataServiceClient;
            StorageServiceClient = storageServiceClient;
            TimeService = timeService;
            ConfigurationManager = configurationManager;
            ClientCommandProcessor = clientCommandProcessor;

            foldersToReindex = new List<ServerPath>();
        }

        public IItemManager ItemManager { get; private set; }
        public IMetadataServiceClient MetadataServiceClient { get; private set; }
        public IStorageServiceClient StorageServiceClient { get; private set; }
        public ITimeService TimeService { get; private set; }
        public IConfigurationManager ConfigurationManager { get; private set; }
        public IClientCommandProcessor ClientCommandProcessor { get; private set; }

        /// <summary>
        /// Returns a snapshot so callers can iterate without holding the lock; paths added or
        /// removed later do not show in the array already returned.
        /// </summary>
        public ServerPath[] GetFoldersToReindex()
        {
            lock (foldersToReindex)
            {
                return foldersToReindex.ToArray();
            }
        }

        /// <summary>
        /// Removing a path that is not in the list does nothing.
        /// </summary>
        public void MarkFolderAsIndexed(ServerPath path)
        {
            lock (foldersToReindex)
            {
                foldersToReindex.Remove(path);
            }
        }

        public bool ShouldReindexFolder(ServerPath path)
        {
            lock (foldersToReindex)
            {
                return foldersToReindex.Contains(path);
            }
        }

        /// <summary>
        /// The check and the add share one lock so concurrent calls cannot insert the same path
        /// twice; calling this twice with one path leaves one entry, which a single
        /// MarkFolderAsIndexed clears.
        /// </summary>
        public void ForceFullReindexing(ServerPath path)
        {
            lock (foldersToReindex)
            {
                if (!foldersToReindex.Contains(path))
                {
                    foldersToReindex.Add(path);
                }
            }
        }
    }
}
