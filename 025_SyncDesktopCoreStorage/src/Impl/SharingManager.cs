/*
 * Carries out sharing operations against the storage service: revoking internal shares, linking a
 * shared folder under the user's Shared top-level folder, ignoring a share, leaving a share and
 * deleting links. Each call uses the StorageServiceClient and ConfigurationManager inherited from
 * StorageBase. Revoking a permission, leaving a share and deleting a link then raise an internal
 * storage event carrying the server's new revision, which InternalStorageEventAggregator forwards
 * to its subscribers. Linking recovers from a name collision by asking the server for a free name
 * and recording a sync issue.
 */
using System;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Events.FileSpace;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Configuration;
using Sync.Server.WebServices.StorageService.Client.Common;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using NLog;

namespace Sync.Desktop.Core.Storage.Impl
{
    /// <summary>
    /// Provides an interface for storage sharing capabilities.
    /// </summary>
    public class SharingManager : StorageBase, ISharingManager, IInternalStorageEventSource
    {
        /// <summary>
        /// One logger shared by all instances, used for revocation info and for link failures that
        /// are rethrown.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Used only to record the renamed-link case in LinkSharedFolder.
        /// </summary>
        private readonly ISyncIssuesTrackingService syncIssuesTrackingService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SharingManager" /> class.
        /// </summary>
        /// <param name="configurationManager">The configuration manager.</param>
        /// <param name="storageServiceClient">The storage service client.</param>
        /// <param name="syncIssuesTrackingService">The sync issues tracking service.</param>
        public SharingManager(IConfigurationManager configurationManager, IStorageServiceClient storageServiceClient, ISyncIssuesTrackingService syncIssuesTrackingService)
            : base(configurationManager, storageServiceClient)
        {
            Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");
            //
            this.syncIssuesTrackingService = syncIssuesTrackingService;
        }

        /// <summary>
        /// Stops any internal share on a specified item.
        /// </summary>
        /// <param name="path">A path which should not be shared anymore.</param>
        public void StopInternalSharing(ServerPath path)
        {
            Guard.NotNull(path, "path");
            //
            ServerResponse<Permission[]> permissions = StorageServiceClient.GetPermissions();
            // The user id is read from the current configuration on each call rather than cached.
            GuidIdentity currentUserIdentity = ConfigurationManager.CurrentConfiguration.User.UserID;
            // The current user's filespace root, derived from the user id, becomes the file space
            // path of each permission-deleted event raised below.
            ServerPath currentUserFileSpace = ServerPath.CreateSyncFolderPath(currentUserIdentity);
            //
            if (path.Identity != currentUserIdentity)
            {
                // Paths whose identity is not the current user's are left untouched and raise no
                // event, although the permissions list has already been fetched. Otherwise only
                // permissions on exactly this path, held by a GuidIdentity and not inherited from
                // a group (a null flag counts as not inherited), are revoked one by one.
                return;
            }
            //
            permissions.Data.Where(p => p.Path == path && (p.Identity is GuidIdentity) && p.IsInheritedFromGroup != true)
                .ForEach(p => RevokePermission(p, currentUserFileSpace));
        }

        /// <summary>
        /// Links a share with specified entry.
        /// </summary>
        /// <param name="targetPath">Server path of the shared entry.</param>
        /// <param name="fileSpacePath">Server path of the root folder of the user filespace.</param>
        public void LinkSharedFolder(ServerPath targetPath, ServerPath fileSpacePath)
        {
            Guard.NotNull(targetPath, "targetPath");
            Guard.NotNull(fileSpacePath, "fileSpacePath");
            //
            try
            {
                // The link path is the filespace root, then the Shared top-level folder, then the
                // target's own name; a target ending in Projects gives a link named Projects under
                // Shared.
                ServerPath linkPath = fileSpacePath.Append(TopLevelFoldersName.Shared.GetStringValue(), targetPath.Name);
                StorageServiceClient.CreateLink(linkPath, targetPath);
            }
            catch (StorageServiceException exception)
            {
                // Only a name collision is recovered from; any other StorageServiceException is
                // logged and rethrown, and other exception types pass through unlogged.
                if (exception.ErrorCode == StorageServiceErrorCode.PathAlreadyExists)
                {
                    // The server proposes a free name for the same intended link path; only the
                    // returned name is used, placed again under the Shared folder.
                    ServerResponse<string> availableNameResponse = StorageServiceClient.GetAvailableName(fileSpacePath.Append(TopLevelFoldersName.Shared.GetStringValue(), targetPath.Name),
                                                                                                         ServerFileSystemEntryType.Link);
                    ServerPath linkPath = fileSpacePath.Append(TopLevelFoldersName.Shared.GetStringValue(), availableNameResponse.Data);
                    // This retry sits outside the try, so a failure here propagates without the
                    // error log below.
                    StorageServiceClient.CreateLink(linkPath, targetPath);
                    // Recorded as a sync issue only once the renamed link exists, with the target
                    // path as the affected item.
                    syncIssuesTrackingService.ReportSyncIssue(SyncIssueTypes.SharedFolderDownloadedAsCopy, new AffectedItemInfo(null, targetPath));
                }
                else
                {
                    Logger.Error(exception, "Couldn't link shared folder");
                    // A bare throw keeps the original stack trace.
                    throw;
                }
            }
        }

        /// <summary>
        /// Ignores the specified share.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <exception cref="System.ArgumentNullException">path</exception>
        public void IgnoreShare(ServerPath path)
        {
            // A single permission patch on the path for the current user; unlike the other
            // operations here it raises no internal storage event.
            Guard.NotNull(path, "path");
            //
            StorageServiceClient.PatchPermission(path, true, null, ConfigurationManager.CurrentConfiguration.User.UserID);
        }

        /// <summary>
        /// Leaves internal share
        /// </summary>
        /// <param name="path">ServerPath</param>
        /// <param name="linkPath">ServerPath</param>
        public void LeaveInternalShare(ServerPath path, ServerPath linkPath)
        {
            Guard.NotNull(path, "path");
            Guard.NotNull(linkPath, "linkPath");
            //
            ServerResponse response = StorageServiceClient.DeleteLink(linkPath, false);
            // The link was deleted first with the local-folder flag false; if this revocation
            // throws, the link is already gone and no event is raised.
            StorageServiceClient.RevokePermission(path, ConfigurationManager.CurrentConfiguration.User.UserID);
            // The event carries the revision from the link deletion, not from the revocation, and
            // uses the shared target path as its file space path, whereas DeleteLink uses the
            // user's filespace.
            RaiseInternalStorageEvent(new LinkEvent(linkPath,
                                                    response.Revision.Value,
                                                    ServerEventAction.Deleted,
                                                    path,
                                                    true,
                                                    null,
                                                    null,
                                                    null,
                                                    null,
                                                    null,
                                                    null),
                                                    path);
        }

        /// <summary>
        /// Deletes the link.
        /// </summary>
        /// <param name="linkPath">The link file path.</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="fileSpacePath">The user file space path.</param>
        /// <param name="localFolderDeleted">Indicates if local folder shared between users was deleted.</param>
        public void DeleteLink(ServerPath linkPath, ServerPath targetPath, ServerPath fileSpacePath, bool localFolderDeleted = false)
        {
            Guard.NotNull(linkPath, "linkPath");
            Guard.NotNull(targetPath, "targetPath");
            Guard.NotNull(fileSpacePath, "fileSpacePath");
            //
            ServerResponse response = StorageServiceClient.DeleteLink(linkPath, localFolderDeleted);
            // The event carries the deletion's revision; localFolderDeleted only reaches the
            // server call, not the event.
            RaiseInternalStorageEvent(new LinkEvent(linkPath,
                                                    response.Revision.Value,
                                                    ServerEventAction.Deleted,
                                                    targetPath,
                                                    true,
                                                    null,
                                                    null,
                                                    null,
                                                    null,
                                                    null,
                                                    null),
                                                    fileSpacePath);
        }

        private void RevokePermission(Permission permission, ServerPath fileSpace)
        {
            Logger.Info("Revoking permission: {0}", permission);
            // Revokes by the permission's own path and identity, so each identity costs one server
            // call and one event.
            ServerResponse response = StorageServiceClient.RevokePermission(permission.Path, permission.Identity);
            // The event records the entry as a folder, takes the revision from the revocation
            // response and uses the given filespace as its file space path.
            RaiseInternalStorageEvent(new PermissionDeletedEvent(permission.Path,
                                                                 response.Revision.Value,
                                                                 FileSystemEntryType.Folder,
                                                                 permission.Identity,
                                                                 false,
                                                                 null,
                                                                 null,
                                                                 null,
                                                                 null,
                                                                 null,
                                                                 default(ContactType)),
                                                                 fileSpace);
        }
    }
}
