/*
 * Contract for the storage service. It covers uploads and downloads that can be resumed from a
 * saved crypto state, folders and links, single, batch and forced deletes, moves, versions,
 * permissions and shares, locks and unlock requests, events, the newsfeed, user policy and tags.
 * Most calls return ServerResponse or its typed form. The exceptions are GetEvents, which returns
 * ServerEventsResponse, and BeginGetFolderEntries, which returns a Response over a sequence of
 * entry arrays. Items are addressed by ServerPath, and several calls also take a file hash or an
 * expected revision.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Sync.Common.Entities.Events.FileSpace;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Newsfeed;
using Sync.Common.Entities.Paging;
using Sync.Common.Entities.Permissions;
using Sync.Server.WebServices.StorageService.Client.Common;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;
using Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Search;
using Sync.Common.Entities;

namespace Sync.Server.WebServices.StorageService.Client.StorageService
{
    public interface IStorageServiceClient
    {
        /// <summary>
        /// The full upload takes lastSyncHash, a callback for each processed part, and
        /// cancellation. The overload below takes only the file info and the stream.
        /// </summary>
        ServerResponse<FileUploadResult> UploadFile(ServerFileInfo serverFileInfo, Stream inputStream, string lastSyncHash, EventHandler<CryptoFilePartProcessedArgs> onPartUploaded, CancellationToken cancellationToken);
        ServerResponse<FileUploadResult> UploadFile(ServerFileInfo serverFileInfo, Stream inputStream);

        ServerResponse<FileUploadInfo> GetFileUploadInfo(ServerPath path);
        /// <summary>
        /// Unlike UploadFile, this takes currentCryptoMethodState instead of lastSyncHash, giving
        /// the state string to continue from.
        /// </summary>
        ServerResponse<FileUploadResult> ResumeUploadFile(ServerFileInfo serverFileInfo, Stream inputStream, string currentCryptoMethodState, EventHandler<CryptoFilePartProcessedArgs> onPartUploaded, CancellationToken cancellationToken);
        ServerResponse CreateFolder(ServerPath path);
        ServerResponse CreateLink(ServerPath path, ServerPath targetPath, bool? isSyncedByDefault = null);
        ServerResponse DeleteFile(ServerPath path, string fileHash);
        /// <summary>
        /// Both batch forms accept any enumerable of BatchDeleteItem and answer with an array of
        /// BatchDeleteResult.
        /// </summary>
        ServerResponse<BatchDeleteResult[]> DeleteItems(IEnumerable<BatchDeleteItem> items);
        ServerResponse<BatchDeleteResult[]> ForceDeleteItems(IEnumerable<BatchDeleteItem> items);
        ServerResponse DeleteLink(ServerPath path, bool localFolderDeleted = false);
        ServerResponse DownloadFile(ServerPath path, Stream outputStream, string hash, EventHandler<CryptoFilePartProcessedArgs> onStateChanged, CancellationToken cancellationToken);
        /// <summary>
        /// Mirrors ResumeUploadFile: besides the hash, it takes currentMethodState to continue a
        /// download.
        /// </summary>
        ServerResponse ResumeDownloadFile(ServerPath path, Stream outputStream, string hash, string currentMethodState, EventHandler<CryptoFilePartProcessedArgs> onStateChanged, CancellationToken cancellationToken);
        ServerResponse<bool> FolderExists(ServerPath path);
        ServerResponse ForceDeleteFile(ServerPath path);
        ServerResponse ForceDeleteFolder(ServerPath path);
        /// <summary>
        /// expectedCurrentRevision is nullable, so a caller can pass null to give no expected
        /// revision.
        /// </summary>
        ServerResponse MoveItem(ServerPath path, ServerPath newPath, long? expectedCurrentRevision);
        ServerResponse<string> GetAvailableName(ServerPath initialPath, ServerFileSystemEntryType entryType);

        /// <summary>
        /// Takes the last revision known for each file space, and for the organization and policy
        /// event streams.
        /// </summary>
        ServerEventsResponse GetEvents(FileSpaceRevision[] fileSpaceRevisions, long organizationRevision, long policyRevision);

        ServerResponse<ServerFileInfo> GetFileInfo(ServerPath path, string hash);

        ServerResponse<ServerFileVersionInfo[]> GetFileVersions(ServerPath path);
        ServerResponse RestoreFileVersion(ServerPath serverPath, int versionNumber);
        /// <summary>
        /// Defaults are no folder filter (null), GetFolderEntriesOptions.None and a batch size of
        /// 100. The options are flags and can be combined, for example Recursive | IncludeDeleted.
        /// The result is a sequence of entry arrays rather than one flat list.
        /// </summary>
        Response<IEnumerable<ServerFileSystemEntryInfo[]>> BeginGetFolderEntries(ServerPath serverPath, IEnumerable<string> folderFilter = null, GetFolderEntriesOptions options = GetFolderEntriesOptions.None, int batchSize = 100);
        ServerResponse<SearchResultInfo> GetSearchResultEntries(SearchRequestQuery query);
        /// <summary>
        /// Obsolete with error set to true, so any call to this method fails to compile.
        /// </summary>
        [Obsolete("Undefined behavior on BE", true)]
        ServerResponse<Permission> GetPermission(ServerPath path, GuidIdentity granteeIdentity);

        ServerResponse<Permission[]> GetPermissions();
        /// <summary>
        /// Paged by pageNumber and pageSize, and ordered by a sort type and direction.
        /// </summary>
        ServerResponse<QueryResults<ShareDialogPermission>> GetShareDialogPermissions(ServerPath path, int pageNumber, int pageSize, ShareDialogPermissionSortType sortType, SortDirection sortDirection);

        /// <summary>
        /// isSyncedByDefault defaults to true here, while CreateLink leaves it null by default.
        /// </summary>
        ServerResponse GrantPermission(ServerPath path, Identity granteeIdentity, PermissionLevel permissionLevel, bool isSyncedByDefault = true);
        ServerResponse<ShareDialogPermission> GrantExternalPermission(ServerPath path, string password, bool isDirect);
        /// <summary>
        /// isGranteeNotified and permissionLevel are both nullable, and granteeIdentity defaults to
        /// null.
        /// </summary>
        ServerResponse PatchPermission(ServerPath path, bool? isGranteeNotified, PermissionLevel? permissionLevel, GuidIdentity granteeIdentity = null);
        ServerResponse<Permission> GetPermanentExternalPermission(ServerPath path, bool isDirect = false);
        ServerResponse PermanentDeleteItem(ServerPath path);
        ServerResponse RestoreDeletedItem(ServerPath path);
        ServerResponse RevokePermission(ServerPath path);
        /// <summary>
        /// Unlike the overload above, this one names the grantee whose permission is revoked.
        /// </summary>
        ServerResponse RevokePermission(ServerPath path, Identity granteeIdentity);

        ServerResponse LockFile(ServerPath path);
        ServerResponse UnlockFile(ServerPath path);
        ServerResponse<ServerFileLock> GetLockInfo(ServerPath serverPath);
        ServerResponse PutUnlockRequest(ServerPath path, GuidIdentity requesterIdentity);
        ServerResponse DeleteUnlockRequest(ServerPath path, GuidIdentity requesterIdentity);
        /// <summary>
        /// Unlike the two calls above, this one takes the locker's identity and no path.
        /// </summary>
        ServerResponse<UnlockRequest[]> GetUnlockRequests(GuidIdentity lockerIdentity);

        ServerResponse<QueryResults<ServerFileSpaceEvent>> GetNewsfeed(NewsfeedQuery query);

        ServerResponse<UserPolicy> GetUserPolicy(GuidIdentity identity);

        /// <summary>
        /// Tags are added and removed per path, and each call carries an organization ID.
        /// </summary>
        ServerResponse CreateTag(ServerPath path, string tag, long organizationId);
        ServerResponse DeleteTag(ServerPath path, string tag, long organizationId);
    }
}
