/*
 * Bundles the services the sync rules need into one object that is read-only from outside.
 * SyncEngine creates it through a factory, handing over the same ISyncTaskScheduler that it stops
 * on suspend and stop, and passes it to each rule's Process call and to SyncProgressHelper. The
 * constructor checks every dependency with Guard.NotNull before it assigns any of them. It then
 * stores each one in a property that nothing in this class changes afterwards.
 */
using Sync.Common.Contracts;
using Sync.Common.ServiceClients.Metadata;
using Sync.Desktop.Core.Common.Cryptography;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Indexer.Local;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.UnsupportedNames;
using Sync.Desktop.Core.Storage;
using Sync.Server.WebServices.StorageService.Client.KmsService;
using Sync.Server.WebServices.StorageService.Client.StorageService;

namespace Sync.Desktop.Core.Engine.Impl
{
    internal class SyncEngineContext : ISyncEngineContext
    {
        /// <summary>
        /// All twenty-three dependencies are required. The parameter order differs from the order
        /// of the checks and the assignments, so match by name when adding one, and give it a
        /// parameter, a Guard.NotNull call and an assignment like the rest.
        /// </summary>
        public SyncEngineContext(
            ISyncTaskScheduler syncTaskScheduler,
            ITimeService timeService,
            IAwaiter awaiter,
            IHasher hasher,
            IFileSystem fileSystem,
            IConfigurationManager configurationManager,
            IItemManager itemManager,
            ISpoolTransferManager spoolTransferManager,
            IKeyManager keyManager,
            IStorageServiceClient storageServiceClient,
            IFileManager fileManager,
            IFileTransferManager fileTransferManager,
            IFileTransferHistoryManager fileTransferHistoryManager,
            ISharingManager sharingManager,
            ILocalIndexingRequestQueue localIndexingRequestQueue,
            IFileSystemEntryFilter fileSystemEntryFilter,
            IMappingApplicationDataManager mappingApplicationDataManager,
            ILocalIndexer localIndexer,
            IMetadataServiceClient metadataServiceClient,
            ISupportedPathsManager supportedPathsManager,
            ISyncIssuesTrackingService syncIssuesTrackingService,
            ISyncEngineDownloadManager syncEngineDownloadManager,
            ISyncEngineUploadManager syncEngineUploadManager)
        {
            // Each of the twenty-three parameters has its own check, and all checks run before the
            // first assignment.
            Guard.NotNull(syncTaskScheduler, "syncTaskScheduler");
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(spoolTransferManager, "spoolTransferManager");
            Guard.NotNull(keyManager, "keyManager");
            Guard.NotNull(storageServiceClient, "storageServiceClient");
            Guard.NotNull(fileManager, "fileManager");
            Guard.NotNull(fileTransferManager, "fileTransferManager");
            Guard.NotNull(sharingManager, "sharingManager");
            Guard.NotNull(hasher, "hasher");
            Guard.NotNull(localIndexingRequestQueue, "localIndexingRequestQueue");
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");
            Guard.NotNull(mappingApplicationDataManager, "mappingApplicationDataManager");
            Guard.NotNull(localIndexer, "localIndexer");
            Guard.NotNull(awaiter, "awaiter");
            Guard.NotNull(metadataServiceClient, "metadataServiceClient");
            Guard.NotNull(supportedPathsManager, "supportedPathsManager");
            Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");
            Guard.NotNull(fileTransferHistoryManager, "fileTransferHistoryManager");
            Guard.NotNull(syncEngineDownloadManager, "syncEngineDownloadManager");
            Guard.NotNull(syncEngineUploadManager, "syncEngineUploadManager");

            this.SyncTaskScheduler = syncTaskScheduler;
            this.TimeService = timeService;
            this.FileSystem = fileSystem;
            this.ConfigurationManager = configurationManager;
            // SyncEngine.ProcessRules casts this value to IItemProvider to get the states to
            // process, so the item manager passed in must also implement that interface or the
            // cast throws InvalidCastException.
            this.ItemManager = itemManager;
            this.SpoolTransferManager = spoolTransferManager;
            this.KeyManager = keyManager;
            this.StorageServiceClient = storageServiceClient;
            this.FileManager = fileManager;
            this.FileTransferManager = fileTransferManager;
            this.SharingManager = sharingManager;
            this.Hasher = hasher;
            this.LocalIndexingRequestQueue = localIndexingRequestQueue;
            this.FileSystemEntryFilter = fileSystemEntryFilter;
            this.MappingApplicationDataManager = mappingApplicationDataManager;
            // SyncEngine.ProcessRules reads IsFullScanInProgress from this value to hold back
            // LocalAdded rules and to switch its loop to five-second polling during a full scan.
            this.LocalIndexer = localIndexer;
            this.Awaiter = awaiter;
            this.MetadataServiceClient = metadataServiceClient;
            this.SupportedPathsManager = supportedPathsManager;
            this.SyncIssuesTrackingService = syncIssuesTrackingService;
            this.FileTransferHistoryManager = fileTransferHistoryManager;
            this.SyncEngineDownloadManager = syncEngineDownloadManager;
            this.SyncEngineUploadManager = syncEngineUploadManager;
        }

        public ITimeService TimeService { get; private set; }

        public IFileSystem FileSystem { get; private set; }

        public IFileSystemEntryFilter FileSystemEntryFilter { get; private set; }

        public IConfigurationManager ConfigurationManager { get; private set; }

        public IItemManager ItemManager { get; private set; }

        public ISpoolTransferManager SpoolTransferManager { get; private set; }

        public IKeyManager KeyManager { get; private set; }

        public IStorageServiceClient StorageServiceClient { get; private set; }

        public IFileManager FileManager { get; private set; }

        public IFileTransferManager FileTransferManager { get; private set; }

        public ISharingManager SharingManager { get; private set; }

        public IHasher Hasher { get; private set; }

        /// <summary>
        /// Get-only, so only the constructor can set it; the properties with private setters are
        /// also assigned only in the constructor.
        /// </summary>
        public ISyncTaskScheduler SyncTaskScheduler { get; }

        public ILocalIndexingRequestQueue LocalIndexingRequestQueue { get; private set; }

        public ILocalIndexer LocalIndexer { get; private set; }

        public IMappingApplicationDataManager MappingApplicationDataManager { get; private set; }

        public IAwaiter Awaiter { get; private set; }

        public IMetadataServiceClient MetadataServiceClient { get; private set; }

        public ISupportedPathsManager SupportedPathsManager { get; private set; }

        public ISyncIssuesTrackingService SyncIssuesTrackingService { get; private set; }

        /// <summary>
        /// SyncEngine reads HasItems and GetItems from this value to serve its own file transfer
        /// history members.
        /// </summary>
        public IFileTransferHistoryManager FileTransferHistoryManager { get; }

        public ISyncEngineDownloadManager SyncEngineDownloadManager { get; }

        public ISyncEngineUploadManager SyncEngineUploadManager { get; }
    }
}
