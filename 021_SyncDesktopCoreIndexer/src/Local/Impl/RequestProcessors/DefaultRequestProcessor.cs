namespace Sync.Desktop.Core.Indexer.Local.Impl.RequestProcessors
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using NLog;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Utils;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Common;
    using Sync.Desktop.Core.Common.IO;
    using Sync.Desktop.Core.Common.SyncIssues;
    using Sync.Desktop.Core.Configuration;
    using Sync.Desktop.Core.Configuration.Impl;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.Events;
    using Sync.Desktop.Core.Items.Impl.Entities;
    using Sync.Desktop.Core.Items.Indexing;

    using DateTime = System.DateTime;

    /// <summary>
    /// Performs the indexing of local files by inspecting the file system and storing the
    /// information in the DB.
    /// </summary>
    public class DefaultRequestProcessor : IRequestProcessor, ILocalScanner
    {
        /// <summary>
        /// The static NLog logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(typeof(LocalIndexer).FullName);

        /// <summary>
        /// Underlying file system.
        /// </summary>
        private readonly IFileSystem fileSystem;

        /// <summary>
        /// The queue for requests to the indexer.
        /// </summary>
        private readonly ILocalIndexingRequestQueue indexingRequestQueue;

        /// <summary>
        /// Contains info about the item and mapping information in the DB.
        /// </summary>
        private readonly IItemManager itemManager;

        /// <summary>
        /// Checks names for validity.
        /// </summary>
        private readonly IFileSystemEntryFilter nameFilter;

        /// <summary>
        /// Service to track sync issues.
        /// </summary>
        private readonly ISyncIssuesTrackingService syncIssuesTrackingService;

        /// <summary>
        /// Set of mapping paths that are being scanned at the moment. Mappings can not overlap so
        /// we can use mapping to identify batch of paths belonging to the scanning process.
        /// </summary>
        private readonly ISet<LocalPath> mappingsBeingScanned = new HashSet<LocalPath>();

        /// <summary>
        /// The lock object.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// The mappings list.
        /// </summary>
        private List<MappingDto> mappings;

        /// <summary>
        /// Sets if the last indexing had errors.
        /// </summary>
        private bool haveErrors;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultRequestProcessor" /> class.
        /// </summary>
        /// <param name="fileSystem">
        /// Interface to the underlying file system.
        /// </param>
        /// <param name="itemManager">
        /// Ineterface for managing FileSpace items.
        /// </param>
        /// <param name="nameFilter">
        /// Filts file/folder names.
        /// </param>
        /// <param name="indexingQueue">
        /// The request queue for the directory indexer.
        /// </param>
        /// <param name="syncIssuesTrackingService">
        /// Service to track sync issues.
        /// </param>
        public DefaultRequestProcessor(
            IFileSystem fileSystem,
            IItemManager itemManager,
            IFileSystemEntryFilter nameFilter,
            ILocalIndexingRequestQueue indexingQueue,
            ISyncIssuesTrackingService syncIssuesTrackingService)
        {
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(nameFilter, "nameFilter");
            Guard.NotNull(indexingQueue, "indexingQueue");
            Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");

            this.fileSystem = fileSystem;
            this.itemManager = itemManager;
            this.nameFilter = nameFilter;
            this.indexingRequestQueue = indexingQueue;
            this.syncIssuesTrackingService = syncIssuesTrackingService;

            this.mappings = new List<MappingDto>(this.itemManager.GetPreparedMappings());

            this.itemManager.MappingChanged += this.ItemManagerOnMappingChanged;
            this.itemManager.MappingRemoved += this.ItemManagerOnMappingRemoved;
        }

        public bool IsFullScanInProgress
        {
            get
            {
                lock (this.lockObject)
                {
                    return this.mappingsBeingScanned.Any();
                }
            }
        }

        public bool CanProcess(LocalIndexingRequest request)
        {
            return true;
        }

        public void ProcessRequest(
            LocalIndexingRequest request,
            CancellationToken cancellationToken)
        {
            this.haveErrors = false;
            bool processedWithoutError = false;
            bool skipCompleteNotification = false;
            try
            {
                if (this.ShouldIgnore(request.ItemKey) || !this.IsInMappedFolder(request.ItemKey))
                {
                    return;
                }

                if (this.IsMappedFolder(request.ItemKey))
                {
                    lock (this.lockObject)
                    {
                        this.mappingsBeingScanned.Add(request.ItemKey.Path);
                    }
                }

                if (request.ItemKey.Type == FileSystemEntryType.File)
                {
                    Logger.Debug("Indexing file '{0}'.", request.ItemKey.Path);
                    this.IndexFile(request.ItemKey.Path);
                }
                else
                {
                    Logger.Debug("Indexing folder '{0}'. Depth: {1}.", request.ItemKey.Path, request.IndexingDepth);
                    this.IndexFolder(request.ItemKey.Path, request.IndexingDepth, cancellationToken);
                    Logger.Debug("Finished Indexing folder '{0}'", request.ItemKey.Path);
                }

                processedWithoutError = !this.haveErrors;
            }
            catch (RevisionException)
            {
                skipCompleteNotification = true;
                throw;
            }
            catch (OperationCanceledException)
            {
                // Just pass it up the chain.
                throw;
            }
            catch (PathTooLongException)
            {
                Logger.Warn("Indexing request will be skipped, because path is too long: {0}", request);
            }
            catch (Exception exception)
            {
                var logLevel = LogLevel.Warn;
                if(exception is SyncException)
                {
                    logLevel = LogLevel.Error;
                }

                Logger.LogException(logLevel, exception, "Failed to process indexing request: {0}.", request);
                this.indexingRequestQueue.EnqueueForDelayedIndexing(request.ItemKey, request.IndexingDepth);
            }
            finally
            {
                if (!skipCompleteNotification)
                {
                    request.OnIndexingComplete(processedWithoutError);
                }

                lock (this.lockObject)
                {
                    this.mappingsBeingScanned.Remove(request.ItemKey.Path);
                }
            }
        }

        /// <summary>
        /// Converts <see cref="Common.IO.FileSystemEntryInfo"/> to <see cref="Items.FileSystemEntryMetadata" />.
        /// </summary>
        /// <param name="entry">
        /// The entry.
        /// </param>
        /// <returns>
        /// The <see cref="Items.FileSystemEntryMetadata"/>.
        /// </returns>
        private static FileSystemEntryMetadata ConvertMetadata(FileSystemEntryInfo entry)
        {
            return Switch<FileSystemEntryMetadata>.OnType(entry)
                .Case<Common.IO.FileInfo>(fileInfo => new FileMetadata(fileInfo.CreationDate, fileInfo.LastModifiedDate, fileInfo.Size, null, 0, fileInfo.AlternateName))
                .Case<FolderInfo>(folderInfo => new FolderMetadata(folderInfo.CreationDate, folderInfo.AlternateName))
                .Result;
        }

        /// <summary>
        /// Checks that mappings given have the same paths.
        /// </summary>
        /// <param name="mapping1">
        /// The mapping 1.
        /// </param>
        /// <param name="mapping2">
        /// The mapping 2.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private static bool MappingsHaveTheSamePaths(MappingDto mapping1, MappingDto mapping2)
        {
            return mapping1.LocalPath == mapping2.LocalPath && mapping1.ServerPath == mapping2.ServerPath
                && mapping1.FileSpacePath == mapping2.FileSpacePath;
        }

        /// <summary>
        /// Checks if the path of request lies inside mapped folder.
        /// </summary>
        /// <param name="itemKey">
        /// The path.
        /// </param>
        /// <returns>
        /// True, if path lies inside mapped folders.
        /// </returns>
        private bool IsInMappedFolder(LocalItemKey itemKey)
        {
            lock (this.lockObject)
            {
                if (itemKey.Type == FileSystemEntryType.Folder)
                {
                    return this.mappings.Any(m => m.MappingState == MappingState.Normal && itemKey.Path.IsDescendantOrEqual(m.LocalPath));
                }
                else
                {
                    return this.mappings.Any(m => m.MappingState == MappingState.Normal && itemKey.Path.IsDescendant(m.LocalPath));
                }
            }
        }

        /// <summary>
        /// Checks if the path of request equals to mapped folder path.
        /// </summary>
        /// <param name="itemKey">
        /// The path.
        /// </param>
        /// <returns>
        /// True, if path equals a mapped folder path.
        /// </returns>
        private bool IsMappedFolder(LocalItemKey itemKey)
        {
            lock (this.lockObject)
            {
                if (itemKey.Type == FileSystemEntryType.Folder)
                {
                    return this.mappings.Any(m => m.MappingState == MappingState.Normal && itemKey.Path == m.LocalPath);
                }

                return false;
            }
        }

        /// <summary>
        /// Event handler for Items manager removed mapping.
        /// </summary>
        /// <param name="sender">
        /// Event sender.
        /// </param>
        /// <param name="mappingRemovedEventArgs">
        /// Removed mapping context.
        /// </param>
        private void ItemManagerOnMappingRemoved(object sender, MappingRemovedEventArgs mappingRemovedEventArgs)
        {
            lock (this.lockObject)
            {
                this.mappings.Remove(mappingRemovedEventArgs.Mapping);
            }
        }

        /// <summary>
        /// Event handler for Items manager changed mapping.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="mappingChangedEventArgs">
        /// The mapping changed event args.
        /// </param>
        private void ItemManagerOnMappingChanged(object sender, MappingChangedEventArgs mappingChangedEventArgs)
        {
            lock (this.lockObject)
            {
                this.mappings = this.mappings.Where(m => !MappingsHaveTheSamePaths(m, mappingChangedEventArgs.Mapping))
                    .Append(mappingChangedEventArgs.Mapping).ToList();
            }
        }

        /// <summary>
        /// Indexes a file given a file system path.
        /// </summary>
        /// <param name="localPath">
        /// The path of the file to index.
        /// </param>
        private void IndexFile(LocalPath localPath)
        {
            var localRevision = this.itemManager.GetLocalRevision();
            var fileInfo = this.fileSystem.GetFileInfo(localPath);
            var normalizedPath = fileInfo != null ? LocalPath.Create(fileInfo.Path) : localPath;

            if (normalizedPath != localPath)
            {
                Logger.Debug("Indexer received non-normalized file path '{0}' that was normalized to '{1}'", localPath, normalizedPath);
            }

            var itemKey = new LocalItemKey(normalizedPath, FileSystemEntryType.File);

            if (fileInfo != null)
            {
                this.itemManager.SetLocalVersionMetadata(
                    normalizedPath,
                    new FileMetadata(fileInfo.CreationDate, fileInfo.LastModifiedDate, fileInfo.Size, null, 0, fileInfo.AlternateName),
                    localRevision,
                    RevisionUpdateOption.Default);
            }
            else
            {
                this.itemManager.MarkLocalVersionAsNonexistent(itemKey, localRevision, RevisionUpdateOption.Default);
            }
        }

        /// <summary>
        /// Indexes a folder given a file system path.
        /// </summary>
        /// <param name="localPath">
        /// The path of the folder to index.
        /// </param>
        /// <param name="indexingDepth">
        /// The indexing depth.
        /// </param>
        /// <param name="cancellationToken">
        ///     The cancellation token.
        /// </param>
        private void IndexFolder(LocalPath localPath, IndexingDepth indexingDepth, CancellationToken cancellationToken)
        {
            var localRevision = this.itemManager.GetLocalRevision();
            var folderInfo = this.fileSystem.GetFolderInfo(localPath);
            var normalizedPath = folderInfo != null ? LocalPath.Create(folderInfo.Path) : localPath;
            if (normalizedPath != localPath)
            {
                Logger.Debug("Indexer received non-normalized folder path '{0}' that was normalized to '{1}'", localPath, normalizedPath);
            }

            var itemKey = new LocalItemKey(normalizedPath, FileSystemEntryType.Folder);

            if (folderInfo == null)
            {
                this.itemManager.MarkLocalVersionAsNonexistent(itemKey, localRevision, RevisionUpdateOption.Default);
                return;
            }

            if ((folderInfo.Attributes & FileAttributes.ReparsePoint) != 0)
            {
                Logger.Info("Skipping symbolic link {0}", normalizedPath);
                return;
            }

            var folderMetadata =
                new FolderMetadata(folderInfo.CreationDate == DateTime.MinValue ?
                                       new DateTime(0, DateTimeKind.Utc) : folderInfo.CreationDate,
                                   folderInfo.AlternateName);

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                FileSystemEntryInfo[] children;
                try
                {
                    children =
                        this.fileSystem.GetFolderEntires(normalizedPath)
                            .Where(this.ShouldNotIgnore)
                            .ToArray();
                }
                catch (Exception exception)
                {
                    if (exception is UnauthorizedAccessException)
                    {
                        this.syncIssuesTrackingService.ReportSyncIssue(
                            SyncIssueTypes.NoReadPermissionsForFolder,
                            new AffectedItemInfo(normalizedPath));
                    }

                    if (!this.fileSystem.FolderExists(normalizedPath))
                    {
                        // If folder does not exist we should mark it as non existent. If exception was about some other folder - no harm done.
                        this.itemManager.MarkLocalVersionAsNonexistent(itemKey, localRevision, RevisionUpdateOption.Default);
                        return;
                    }

                    throw;
                }

                cancellationToken.ThrowIfCancellationRequested();

                switch (indexingDepth)
                {
                    case IndexingDepth.ItemOnly:
                        {
                            this.itemManager.SetLocalVersionMetadata(normalizedPath, folderMetadata, localRevision, RevisionUpdateOption.Default);
                            break;
                        }

                    case IndexingDepth.OneLevelDeep:
                    case IndexingDepth.Recursive:
                        {
                            using (var batchUpdater = this.itemManager.BeginUpdateLocalFolder(normalizedPath, folderMetadata, localRevision))
                            {
                                foreach (var child in children)
                                {
                                    var metadata = ConvertMetadata(child);
                                    batchUpdater.AddItem(LocalPath.Create(child.Path), metadata);
                                }

                                batchUpdater.Complete();
                            }

                            if (indexingDepth == IndexingDepth.Recursive)
                            {
                                children.OfType<FolderInfo>()
                                    .Select(f => LocalPath.Create(f.Path))
                                    .ForEach(path => this.IndexFolder(path, indexingDepth, cancellationToken));
                            }

                            break;
                        }

                    default:
                        throw new InvalidOperationException("Unexpected indexing depth");
                }
            }
            catch (RevisionException)
            {
                throw; // Let the revision exceptions propagate upwards.
            }
            catch (OperationCanceledException)
            {
                // Just pass it up the chain.
                throw;
            }
            catch (Exception exception)
            {
                this.indexingRequestQueue.EnqueueForDelayedIndexing(new LocalItemKey(normalizedPath, FileSystemEntryType.Folder), indexingDepth);
                {
                    Logger.WarnException(exception, "Failed to index folder '{0}'.", normalizedPath);
                    this.haveErrors = true;
                }
            }
        }

        /// <summary>
        /// Check if the local entry should not be ignored.
        /// </summary>
        /// <param name="info">
        /// The info.
        /// </param>
        /// <returns>
        /// True to keep.
        /// </returns>
        private bool ShouldNotIgnore(FileSystemEntryInfo info)
        {
            return Switch<bool>.OnType(info)
                .Case<Common.IO.FileInfo>(this.ShouldNotIgnore)
                .Case<FolderInfo>(this.ShouldNotIgnore)
                .Result;
        }

        /// <summary>
        /// Check if the file should not be ignored.
        /// </summary>
        /// <param name="fileInfo">
        /// The file info.
        /// </param>
        /// <returns>
        /// True to keep.
        /// </returns>
        private bool ShouldNotIgnore(Common.IO.FileInfo fileInfo)
        {
            var filePath = LocalPath.Create(fileInfo.Path);
            return !this.nameFilter.ShouldIgnoreFile(filePath);
        }

        /// <summary>
        /// Check if the directory should not be ignored.
        /// </summary>
        /// <param name="folderInfo">
        /// the folder info.
        /// </param>
        /// <returns>
        /// True to keep.
        /// </returns>
        private bool ShouldNotIgnore(FolderInfo folderInfo)
        {
            var folderPath = LocalPath.Create(folderInfo.Path);
            return !this.nameFilter.ShouldIgnoreFolder(folderPath) && ((folderInfo.Attributes & FileAttributes.ReparsePoint) == 0);
        }

        /// <summary>
        /// Checks if the path given should be ignored
        /// </summary>
        /// <param name="itemKey">
        /// The path.
        /// </param>
        /// <returns>
        /// True to ignore.
        /// </returns>
        private bool ShouldIgnore(LocalItemKey itemKey)
        {
            return itemKey.Type == FileSystemEntryType.File
                        ? this.nameFilter.ShouldIgnoreFile(itemKey.Path)
                        : this.nameFilter.ShouldIgnoreFolder(itemKey.Path);
        }
    }
}
