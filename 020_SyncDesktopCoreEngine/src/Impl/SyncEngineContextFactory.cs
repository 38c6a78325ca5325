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
    /// <summary>
    /// SyncEngineContextFactory
    /// </summary>
    public class SyncEngineContextFactory : ISyncEngineContextFactory
    {
        /// <summary>
        /// Time service
        /// </summary>
        private readonly ITimeService timeService;

        /// <summary>
        /// File system instance.
        /// </summary>
        private readonly IFileSystem fileSystem;

        /// <summary>
        /// Configuration manager
        /// </summary>
        private readonly IConfigurationManager configurationManager;

        /// <summary>
        /// Item manager
        /// </summary>
        private readonly IItemManager itemManager;

        /// <summary>
        /// Spool transfer manager
        /// </summary>
        private readonly ISpoolTransferManager spoolTransferManager;

        /// <summary>
        /// Key manager instance.
        /// </summary>
        private readonly IKeyManager keyManager;

        /// <summary>
        /// Server client instance instance.
        /// </summary>
        private readonly IStorageServiceClient storageServiceClient;

        /// <summary>
        /// File manager.
        /// </summary>
        private readonly IFileManager fileManager;

        /// <summary>
        /// File transfer manager.
        /// </summary>
        private readonly IFileTransferManager fileTransferManager;

        /// <summary>
        /// Sharing manager.
        /// </summary>
        private readonly ISharingManager sharingManager;

        /// <summary>
        /// Hashing service
        /// </summary>
        private readonly IHasher hasher;

        /// <summary>
        /// Indexing request queue instance.
        /// </summary>
        private readonly ILocalIndexingRequestQueue indexingRequestQueue;

        /// <summary>
        /// Name filter instance.
        /// </summary>
        private readonly IFileSystemEntryFilter nameFilter;

        /// <summary>
        /// Mapping application data manager instance.
        /// </summary>
        private readonly IMappingApplicationDataManager mappingApplicationDataManager;

        /// <summary>
        /// Local indexer instance.
        /// </summary>
        private readonly ILocalIndexer localIndexer;

        /// <summary>
        /// Awaiter instance
        /// </summary>
        private readonly IAwaiter awaiter;

        /// <summary>
        /// Metadata service client.
        /// </summary>
        private readonly IMetadataServiceClient metadataServiceClient;

        /// <summary>
        /// Supported paths manager instance.
        /// </summary>
        private readonly ISupportedPathsManager supportedPathsManager;

        /// <summary>
        /// SyncIssues tracking service
        /// </summary>
        private readonly ISyncIssuesTrackingService syncIssuesTrackingService;

        private readonly IFileTransferHistoryManager fileTransferHistoryManager;

        private readonly ISyncEngineDownloadManager syncEngineDownloadManager;

        private readonly ISyncEngineUploadManager syncEngineUploadManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncEngineContextFactory" /> class.
        /// </summary>
        /// <param name="timeService">Time service instance.</param>
        /// <param name="awaiter">The Awaiter instance.</param>
        /// <param name="hasher">Hasher instance.</param>
        /// <param name="fileSystem">File System instance.</param>
        /// <param name="configurationManager">The configuration manager.</param>
        /// <param name="itemManager">The item manager.</param>
        /// <param name="spoolTransferManager">The spool transfer manager.</param>
        /// <param name="keyManager">Key manager instance.</param>
        /// <param name="storageServiceClient">Storage service instance.</param>
        /// <param name="fileManager">File manager.</param>
        /// <param name="fileTransferManager">File transfer manager instance.</param>
        /// <param name="sharingManager">Sharing manager.</param>
        /// <param name="indexingRequestQueue">Indexing request queue instance.</param>
        /// <param name="nameFilter">Name filter instance.</param>
        /// <param name="mappingApplicationDataManager">The mapping application data manager instance.</param>
        /// <param name="localIndexer">Local indexer instance.</param>
        /// <param name="metadataServiceClient">Metadata service client instance.</param>
        /// <param name="supportedPathsManager">Supported paths manager instance.</param>
        /// <param name="syncIssuesTrackingService">SyncIssues tracking service</param>
        /// <exception cref="System.ArgumentNullException">If argument is null</exception>
        public SyncEngineContextFactory(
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
            ILocalIndexingRequestQueue indexingRequestQueue,
            IFileSystemEntryFilter nameFilter,
            IMappingApplicationDataManager mappingApplicationDataManager,
            ILocalIndexer localIndexer,
            IMetadataServiceClient metadataServiceClient,
            ISupportedPathsManager supportedPathsManager,
            ISyncIssuesTrackingService syncIssuesTrackingService,
            ISyncEngineDownloadManager syncEngineDownloadManager,
            ISyncEngineUploadManager syncEngineUploadManager)
        {
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(awaiter, "awaiter");
            Guard.NotNull(hasher, "hasher");
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(spoolTransferManager, "spoolTransferManager");
            Guard.NotNull(keyManager, "keyManager");
            Guard.NotNull(storageServiceClient, "storageServiceClient");
            Guard.NotNull(fileManager, "fileManager");
            Guard.NotNull(fileTransferManager, "fileTransferManager");
            Guard.NotNull(fileTransferHistoryManager, "fileTransferHistoryManager");
            Guard.NotNull(sharingManager, "sharingManager");
            Guard.NotNull(indexingRequestQueue, "indexingRequestQueue");
            Guard.NotNull(nameFilter, "nameFilter");
            Guard.NotNull(mappingApplicationDataManager, "mappingApplicationDataManager");
            Guard.NotNull(localIndexer, "localIndexer");
            Guard.NotNull(metadataServiceClient, "metadataServiceClient");
            Guard.NotNull(supportedPathsManager, "supportedPathsManager");
            Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");
            Guard.NotNull(syncEngineDownloadManager, "syncEngineDownloadManager");
            Guard.NotNull(syncEngineUploadManager, "syncEngineUploadManager");

            this.timeService = timeService;
            this.fileSystem = fileSystem;
            this.configurationManager = configurationManager;
            this.itemManager = itemManager;
            this.spoolTransferManager = spoolTransferManager;
            this.keyManager = keyManager;
            this.storageServiceClient = storageServiceClient;
            this.fileManager = fileManager;
            this.fileTransferManager = fileTransferManager;
            this.sharingManager = sharingManager;
            this.hasher = hasher;
            this.indexingRequestQueue = indexingRequestQueue;
            this.nameFilter = nameFilter;
            this.mappingApplicationDataManager = mappingApplicationDataManager;
            this.localIndexer = localIndexer;
            this.awaiter = awaiter;
            this.metadataServiceClient = metadataServiceClient;
            this.supportedPathsManager = supportedPathsManager;
            this.syncIssuesTrackingService = syncIssuesTrackingService;
            this.fileTransferHistoryManager = fileTransferHistoryManager;
            this.syncEngineDownloadManager = syncEngineDownloadManager;
            this.syncEngineUploadManager = syncEngineUploadManager;
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="ISyncEngineContext"/> implementation.
        /// </summary>
        /// <returns/>
        public ISyncEngineContext Create(ISyncTaskScheduler syncTaskScheduler)
        {
            return new SyncEngineContext(
                syncTaskScheduler,
                this.timeService, 
                this.awaiter, 
                this.hasher, 
                this.fileSystem, 
                this.configurationManager, 
                this.itemManager, 
                this.spoolTransferManager, 
                this.keyManager, 
                this.storageServiceClient, 
                this.fileManager, 
                this.fileTransferManager,
                this.fileTransferHistoryManager,
                this.sharingManager, 
                this.indexingRequestQueue, 
                this.nameFilter, 
                this.mappingApplicationDataManager,
                this.localIndexer,
                this.metadataServiceClient,
                this.supportedPathsManager, 
                this.syncIssuesTrackingService,
                this.syncEngineDownloadManager,
                this.syncEngineUploadManager);
        }
    }
}
