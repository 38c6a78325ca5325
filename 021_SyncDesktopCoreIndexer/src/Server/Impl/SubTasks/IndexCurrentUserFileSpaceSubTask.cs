using System;
using System.Linq;
using System.Threading;
using NLog;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Utils;
using Sync.Desktop.Core.Items;
using Sync.Server.WebServices.StorageService.Client;
using Sync.Server.WebServices.StorageService.Client.StorageService;

namespace Sync.Desktop.Core.Indexer.Server.Impl.SubTasks
{
    /// <summary>
    /// Indexes current user's filespace.
    /// </summary>
    public class IndexCurrentUserFileSpaceSubTask : BaseIndexingSubTask
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The period of time in which we do not perform indexing after an error occurs during the last indexing attempt.
        /// </summary>
        private static readonly TimeSpan IndexingRetryPeriod = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The indexing suspended flag.
        /// </summary>
        private readonly AutoResetFlag indexingSuspendedFlag;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexCurrentUserFileSpaceSubTask"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public IndexCurrentUserFileSpaceSubTask(ServerIndexingContext context)
            : base(context)
        {
            this.indexingSuspendedFlag = new AutoResetFlag(
                context.TimeService, 
                IndexCurrentUserFileSpaceSubTask.IndexingRetryPeriod);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Runs the operation
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns><c>True</c> if operation is done; <c>false</c> if it's not finished and should be ran again.</returns>
        public override bool Run(CancellationToken cancellationToken)
        {
            var fileSpaceFolder = this.Context.ItemManager.GetCurrentUserFileSpace();
            var fileSpacePath = fileSpaceFolder.ServerFileSpacePath;

            if (!fileSpaceFolder.FileSpaceServerRevision.HasValue || this.Context.ShouldReindexFolder(fileSpacePath))
            {
                if (this.indexingSuspendedFlag.IsSet())
                {
                    // indexing of this server path is temporarily suspended due to a previous unexpected error; 
                    // we should not try to index it now because the flag has been set up recently (within the IndexingRetryPeriod time span)
                    return false;
                }

                try
                {
                    this.Index(fileSpacePath, cancellationToken);

                    this.Context.MarkFolderAsIndexed(fileSpacePath);
                }
                catch
                {
                    this.indexingSuspendedFlag.Set();
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Indexes a folder of current user.
        /// </summary>
        /// <param name="serverPath">Server path to the folder to index.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        private void Index(ServerPath serverPath, CancellationToken cancellationToken)
        {
            Logger.Debug("Indexing folder '{0}'", serverPath);

            using (var response = this.Context.StorageServiceClient.BeginGetFolderEntries(
                serverPath,
                new[] 
                {
                    TopLevelFoldersName.Photos.GetStringValue(),
                    TopLevelFoldersName.Links.GetStringValue(),
                    TopLevelFoldersName.Shares.GetStringValue(),
                    TopLevelFoldersName.Keys.GetStringValue(),
                    TopLevelFoldersName.Trash.GetStringValue()
                },
                GetFolderEntriesOptions.IncludeSelf
                    | GetFolderEntriesOptions.Recursive
                    | GetFolderEntriesOptions.IncludePermissions
                    | GetFolderEntriesOptions.IncludeFileLocks
                    | GetFolderEntriesOptions.IncludeSharingInfo,
                100))
            {
                var serverRevision = response.Result.Revision.Value;

                cancellationToken.ThrowIfCancellationRequested();

                using (var folderUpdater = this.Context.ItemManager.BeginUpdateCurrentUserServerFileSpace(serverRevision, FolderUpdateDepth.Children))
                {
                    foreach (var page in response.Result.Data)
                    {
                        foreach (var entry in page)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (entry.ServerPath != serverPath)
                            {
                                var link = entry as ServerLinkInfo;
                                var share = entry as ServerShareInfo;

                                if (link != null)
                                {
                                    folderUpdater.AddLinkedFolder(link.TargetPath, link.ServerPath, null, link.IsSyncedByDefault);
                                }
                                else if (share != null)
                                {
                                    var sharedBy = share.LastModifierIdentity ?? (GuidIdentity)share.ServerPath.Identity;
                                    folderUpdater.AddShare(new Items.Impl.Entities.ShareInvitation(share.ServerPath, sharedBy, share.PermissionLevel, share.IsGranteeNotified, share.Date, serverRevision), serverRevision);
                                }
                                else
                                {
                                    var metadata = ServerIndexerUtils.ConvertMetadata(entry);
                                    folderUpdater.AddItem(entry.ServerPath, metadata);
                                    folderUpdater.SetPermissions(entry.ServerPath, metadata.Type, entry.Permissions ?? Enumerable.Empty<Permission>());

                                    var fileInfo = entry as ServerFileInfo;
                                    if (fileInfo != null && fileInfo.Details.FileLock != null)
                                    {
                                        folderUpdater.AddFileLock(fileInfo.Details.FileLock);
                                    }
                                }
                            }
                        }
                    }

                    folderUpdater.Complete();
                }
            }

            Logger.Debug("Indexed folder '{0}'.", serverPath);
        }

        #endregion Methods
    }
}
