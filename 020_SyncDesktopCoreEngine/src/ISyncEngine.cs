/*
 * Declares the contracts the sync engine is assembled from: a top-level engine that reports
 * transfer history and progress, a download manager that reports per-file download state, and
 * helper interfaces for transfer history, spool transfers, spool folder lookup and per-mapping
 * application data folders. ISyncEngineContext groups the services an engine works with, and
 * ISyncEngineContextFactory builds one around a given task scheduler. Only declarations live here,
 * so behavior and call order depend on the implementations.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.Cryptography;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Engine.Impl.Tasks;
using Sync.Desktop.Core.Indexer.Local;
using Sync.Desktop.Core.Storage;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.UnsupportedNames;
using Sync.Server.WebServices.StorageService.Client.KmsService;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using Sync.Common.ServiceClients.Metadata;

namespace Sync.Desktop.Core.Engine
{
    public interface ISyncEngine
    {
        Boolean HasFileTransferHistory { get; }

        IEnumerable<FileTransferHistoryItem> GetFileTransferHistoryItems(Int32 maxItemCount);
        SyncProgress GetSyncProgress();
    }

    /// <summary>
    /// Members take the implicit values 0 to 8 in declaration order, so Initiated is 0 and Failed
    /// is 8; inserting or reordering members shifts these numbers wherever they are stored or
    /// compared as integers.
    /// </summary>
    public enum DownloadFileState { Initiated, 
                                    Started,
                                    Downloading,
                                    Downloaded,
                                    Verifying,
                                    Verified,
                                    Completed,
                                    Cancelled,
                                    Failed,
                                };

    public interface ISyncEngineDownloadManager
    {
        event EventHandler<DownloadFileStateChangedEventArgs> DownloadFileStateChanged;

        /// <summary>
        /// Nullable so a file with no known state can be told apart from Initiated, which is the
        /// enum's default value of 0.
        /// </summary>
        DownloadFileState? GetDownloadFileState(Guid fileId);

        /// <summary>
        /// Interruption and cancellation arrive as separate tokens, so callers can signal the two
        /// independently; progress goes back through the callback as TransferState values.
        /// </summary>
        void DownloadFile(FileDto fileDto, System.Threading.CancellationToken interruptionToken, System.Threading.CancellationToken cancellationToken, Action<TransferState> progressCallback);
    }


    #region Helper interfaces


    public interface IFileTransferHistoryManager
    {
        Boolean HasItems { get; }

        void AddItem(FileTransferHistoryItem item);
        IEnumerable<FileTransferHistoryItem> GetItems(Int32 maxItemCount);
    }


    public interface ISpoolTransferManager
    {
        /// <summary>
        /// The SpoolTransfer returned here is the handle that FinishSpoolTransfer takes, so the two
        /// calls work as a pair for one file.
        /// </summary>
        SpoolTransfer BeginSpoolTransfer(Guid fileID, FileTransferType transferType, FileHash fileHash, LocalPath filePath);
        /// <summary>
        /// The flag chooses whether the spool file is deleted along with finishing the transfer or
        /// kept.
        /// </summary>
        void FinishSpoolTransfer(SpoolTransfer spoolTransfer, Boolean deleteSpoolFile);
    }

    public interface ISpoolFolderLocator
    {
        /// <summary>
        /// Resolves the spool folder from the path of the file being transferred, so different
        /// files can map to different spool folders.
        /// </summary>
        LocalPath GetSpoolFolderByPath(LocalPath filePath);
    }

    public interface IMappingApplicationDataManager
    {
        /// <summary>
        /// Prepare and Remove both take the mapping's root folder, while
        /// FindApplicationDataFolderByPath starts from any local path.
        /// </summary>
        void PrepareApplicationDataFolderForMapping(LocalPath mappingFolder);
        void RemoveApplicationDataFolderFromMapping(LocalPath mappingFolder);

        LocalPath FindApplicationDataFolderByPath(LocalPath localPath);
    }


    public interface ISyncEngineContextFactory
    {
        /// <summary>
        /// The scheduler passed in becomes the context's SyncTaskScheduler; every other service is
        /// supplied by the factory.
        /// </summary>
        ISyncEngineContext Create(ISyncTaskScheduler syncTaskScheduler);
    }

    public interface ISyncEngineContext
    {
        ISyncTaskScheduler SyncTaskScheduler { get; }
        ITimeService TimeService { get; }
        IFileSystem FileSystem { get; }
        IFileSystemEntryFilter FileSystemEntryFilter { get; }
        IConfigurationManager ConfigurationManager { get; }
        IItemManager ItemManager { get; }
        ISpoolTransferManager SpoolTransferManager { get; }
        IKeyManager KeyManager { get; }
        IStorageServiceClient StorageServiceClient { get; }
        IFileManager FileManager { get; }
        IFileTransferManager FileTransferManager { get; }
        ISharingManager SharingManager { get; }
        IHasher Hasher { get; }
        ILocalIndexingRequestQueue LocalIndexingRequestQueue { get; }
        ILocalIndexer LocalIndexer { get; }
        IMappingApplicationDataManager MappingApplicationDataManager { get; }
        IAwaiter Awaiter { get; }
        IMetadataServiceClient MetadataServiceClient { get; }
        ISupportedPathsManager SupportedPathsManager { get; }
        ISyncIssuesTrackingService SyncIssuesTrackingService { get; }
        
        IFileTransferHistoryManager FileTransferHistoryManager { get; }
        ISyncEngineDownloadManager SyncEngineDownloadManager { get; }
        ISyncEngineUploadManager SyncEngineUploadManager { get; }
    }

    #endregion
}
