/*
 * Stores sync items (files and folders), their permissions and share invitations in a local
 * database and rebuilds DTOs from its rows. The constructor registers 24 numbered schema patches
 * with the DbRepository base, and each one runs through ExecuteSchemaUpdate. Read methods are
 * iterators that stream rows one at a time, and ReadItem picks ReadFile or ReadFolder from the
 * IsFolder column. SaveItem writes the columns that ReadFile and ReadFolder later read back. Write
 * methods take an optional ITransactionAdapter that is handed to GetContext, so several saves and
 * deletes can share one caller-supplied transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using NLog;

using Sync.Common.Contracts;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Entities.Users;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.Repository;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Impl.Services.Repository.Schema;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository
{
    public class ItemRepository : DbRepository, IItemRepository
    {
        /// <summary>
        /// Appended to the sync folder path in RemapItems to build a LIKE prefix pattern; "%"
        /// matches any trailing characters.
        /// </summary>
        private const string SqlLikeCharacter = "%";

        /// <summary>
        /// Trace calls below are wrapped in IsTraceEnabled checks, so the message arguments and
        /// GetTransactionID are only evaluated when trace logging is on.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Supplies the data folder returned by GetDataFolder, and is handed to every schema update
        /// during initialization.
        /// </summary>
        private readonly IConfigurationManager configurationManager;

        public ItemRepository(IDbConnectionFactory dbConnectionFactory, IConfigurationManager configurationManager) : base(dbConnectionFactory, "Items")
        {
            // Checked here because GetDataFolder and ExecuteSchemaUpdate dereference this field
            // without further checks.
            Guard.NotNull(configurationManager, "configurationManager");

            this.configurationManager = configurationManager;

            // Each Patch pairs a schema number with a delegate that builds and runs the matching
            // SchemaUpdate type. A new schema change needs the next number and its own
            // SchemaUpdate type, plus matching column handling in SaveItem and the Read methods.
            RegisterPatches(
                new Patch(1, ExecuteSchemaUpdate<SchemaUpdate1>),
                new Patch(2, ExecuteSchemaUpdate<SchemaUpdate2>),
                new Patch(3, ExecuteSchemaUpdate<SchemaUpdate3>),
                new Patch(4, ExecuteSchemaUpdate<SchemaUpdate4>),
                new Patch(5, ExecuteSchemaUpdate<SchemaUpdate5>),
                new Patch(6, ExecuteSchemaUpdate<SchemaUpdate6>),
                new Patch(7, ExecuteSchemaUpdate<SchemaUpdate7>),
                new Patch(8, ExecuteSchemaUpdate<SchemaUpdate8>),
                new Patch(9, ExecuteSchemaUpdate<SchemaUpdate9>),
                new Patch(10, ExecuteSchemaUpdate<SchemaUpdate10>),
                new Patch(11, ExecuteSchemaUpdate<SchemaUpdate11>),
                new Patch(12, ExecuteSchemaUpdate<SchemaUpdate12>),
                new Patch(13, ExecuteSchemaUpdate<SchemaUpdate13>),
                new Patch(14, ExecuteSchemaUpdate<SchemaUpdate14>),
                new Patch(15, ExecuteSchemaUpdate<SchemaUpdate15>),
                new Patch(16, ExecuteSchemaUpdate<SchemaUpdate16>),
                new Patch(17, ExecuteSchemaUpdate<SchemaUpdate17>),
                new Patch(18, ExecuteSchemaUpdate<SchemaUpdate18>),
                new Patch(19, ExecuteSchemaUpdate<SchemaUpdate19>),
                new Patch(20, ExecuteSchemaUpdate<SchemaUpdate20>),
                new Patch(21, ExecuteSchemaUpdate<SchemaUpdate21>),
                new Patch(22, ExecuteSchemaUpdate<SchemaUpdate22>),
                new Patch(23, ExecuteSchemaUpdate<SchemaUpdate23>),
                new Patch(24, ExecuteSchemaUpdate<SchemaUpdate24>));
        }

        /// <summary>
        /// Gets all known items from the repository sorted in ascending order by server path level.
        /// </summary>
        /// <returns>Items sorted by server path level.</returns>
        public IEnumerable<ItemDto> GetItemsOrderedByLevel()
        {
            // Because this is an iterator, no query runs until the caller enumerates it. The
            // context, command and reader stay open until enumeration finishes or the enumerator
            // is disposed. Ordering by ServerPathLevel, the segment count stored by SaveItem,
            // returns shallower paths first: a level-1 folder comes before a level-2 file inside
            // it.
            using (DbContext context = GetContext())
            using (IDbCommand command = context.GetCommand("SELECT * FROM Items ORDER BY ServerPathLevel ASC"))
            using (DataReaderWrapper reader = new DataReaderWrapper(command.ExecuteReader()))
            {
                while (reader.Read())
                {
                    // ReadItem returns a FileDto or a FolderDto depending on the row's IsFolder
                    // flag.
                    yield return ReadItem(reader);
                }
            }
        }

        /// <summary>
        /// Streams every stored invitation in no particular order; like GetItemsOrderedByLevel, the
        /// reader stays open while the caller enumerates.
        /// </summary>
        public IEnumerable<ShareInvitation> GetShareInvitations()
        {
            using (DbContext context = GetContext())
            using (IDbCommand command = context.GetCommand("SELECT * FROM ShareInvitations"))
            using (DataReaderWrapper reader = new DataReaderWrapper(command.ExecuteReader()))
            {
                while (reader.Read())
                {
                    yield return ReadShareInvitation(reader);
                }
            }
        }

        /// <summary>
        /// Writes one row per item ID with an insert-or-replace, so saving an existing ID
        /// overwrites its row instead of adding a second one.
        /// </summary>
        public void SaveItem(ItemDto itemDto, ITransactionAdapter transaction = null)
        {
            Guard.NotNull(itemDto, "itemDto");

            using (DbContext context = GetContext(transaction))
            using (DbInsertOrReplaceCommand insertOrReplaceCommand = context.GetInsertOrReplaceCommand("Items", true))
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace("Saving item: {0}. Transaction ID: {1}.", itemDto, GetTransactionID());
                }

                // These columns apply to both files and folders. ServerPathLevel is derived rather
                // than stored on the DTO; a server path with three segments is saved as 3. Tags
                // are joined with commas, so ["a","b"] becomes "a,b", and a null tag list stays
                // null. The readers split this value again on ','.
                insertOrReplaceCommand
                    .AddColumn("ID", itemDto.ID)
                    .AddColumn("ServerPath", itemDto.PathMapping.ServerPath)
                    .AddColumn("ServerPathLevel", itemDto.PathMapping.ServerPath.SegmentCount)
                    .AddColumn("LocalPath", itemDto.PathMapping.LocalPath)
                    .AddColumn("ServerVersionState", itemDto.ServerVersionBase.State)
                    .AddColumn("LocalVersionState", itemDto.LocalVersionBase.State)
                    .AddColumn("WasSynced", itemDto.WasSynced)
                    .AddColumn("IsFolder", itemDto is FolderDto)
                    .AddColumn("FileSpaceID", itemDto.FileSpaceID)
                    .AddColumn("IsSyncExplicitlyDisabled", itemDto.IsSyncExplicitlyDisabled)
                    .AddColumn("ServerItemRevision", itemDto.ServerVersionBase.Revision)
                    .AddColumn("Tags", itemDto.ServerVersionBase.Metadata.Tags != null ? string.Join(",", itemDto.ServerVersionBase.Metadata.Tags) : null)
                    .AddColumn("PendingMoveToItemID", itemDto.PendingMoveToItemID);

                // File-only columns. When the file has no server lock, the three lock columns are
                // written as null, and ReadFile then skips rebuilding a lock because
                // LockerIdentity is null.
                FileDto fileDto = itemDto as FileDto;
                if (fileDto != null)
                {
                    FileMetadata serverFileMetadata = fileDto.ServerVersion.Metadata;
                    FileMetadata localFileMetadata = fileDto.LocalVersion.Metadata;
                    ServerFileLock serverLock = fileDto.ServerLock;

                    insertOrReplaceCommand
                        .AddColumn("ServerCreationDate", serverFileMetadata.CreationDate)
                        .AddColumn("ServerLastModifiedDate", serverFileMetadata.LastModifiedDate)
                        .AddColumn("ServerSize", serverFileMetadata.Size)
                        .AddColumn("ServerHash", serverFileMetadata.Hash)
                        .AddColumn("ServerVersionNumber", serverFileMetadata.VersionNumber)
                        .AddColumn("LocalCreationDate", localFileMetadata.CreationDate)
                        .AddColumn("LocalLastModifiedDate", localFileMetadata.LastModifiedDate)
                        .AddColumn("LocalSize", localFileMetadata.Size)
                        .AddColumn("LocalHash", localFileMetadata.Hash)
                        .AddColumn("LocalAlternateName", localFileMetadata.AlternateName)
                        .AddColumn("LastSyncedVersionHash", fileDto.LastSyncedVersionHash)
                        .AddColumn("LockerIdentity", serverLock?.LockerIdentity)
                        .AddColumn("LockerDisplayName", serverLock?.LockerDisplayName)
                        .AddColumn("LockDate", serverLock?.LockDate);
                }

                // Folder-only columns. Server folder metadata has no alternate name here; only the
                // local side stores LocalAlternateName.
                FolderDto folderDto = itemDto as FolderDto;
                if (folderDto != null)
                {
                    FolderMetadata serverFolderMetadata = folderDto.ServerVersion.Metadata;
                    FolderMetadata localFolderMetadata = folderDto.LocalVersion.Metadata;

                    insertOrReplaceCommand
                        .AddColumn("ServerCreationDate", serverFolderMetadata.CreationDate)
                        .AddColumn("LocalCreationDate", localFolderMetadata.CreationDate)
                        .AddColumn("LocalAlternateName", localFolderMetadata.AlternateName)
                        .AddColumn("FileSpaceServerRevision", folderDto.FileSpaceServerRevision)
                        .AddColumn("LinkPath", folderDto.LinkPath);
                }

                // The row is written only here, after all columns for the item's concrete type
                // have been added.
                insertOrReplaceCommand.Execute();
            }
        }

        /// <summary>
        /// Removes each item's row together with its permission rows. An empty sequence runs no
        /// statement at all.
        /// </summary>
        public void DeleteItems(IEnumerable<Guid> itemIDs, ITransactionAdapter transaction = null)
        {
            Guard.NotNull(itemIDs, "itemIDs");

            using (DbContext context = GetContext(transaction))
            using (IDbCommand command = context.GetCommand())
            {
                // Both deletes share one @ID parameter, so an item and its permissions are removed
                // by a single execution.
                command.CommandText = @"
                        DELETE FROM Items WHERE ID = @ID; 
                        DELETE FROM Permissions WHERE ItemID = @ID";

                // The parameter is added without a value and the command is prepared once. Only
                // the value changes on each loop pass, which avoids rebuilding the command for
                // every ID.
                command.AddParameter("@ID");
                command.Prepare();

                foreach (Guid itemID in itemIDs)
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace("Deleting item with ID = {0}. Transaction ID: {1}.", itemID, GetTransactionID());
                    }

                    command.SetParameterValue("@ID", itemID);

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The inner join leaves out any permission row whose ItemID has no matching item, since
        /// the server path and entry type come from the item row.
        /// </summary>
        public IEnumerable<ItemPermission> GetPermissions()
        {
            using (DbContext context = GetContext())
            using (IDbCommand command = context.GetCommand())
            {
                command.CommandText = @"
                        SELECT P.ItemID, P.Identity, P.Level, P.IsLinked, I.ServerPath, I.IsFolder 
                        FROM Permissions AS P INNER JOIN Items AS I ON (P.ItemID = I.ID)";

                using (DataReaderWrapper reader = new DataReaderWrapper(command.ExecuteReader()))
                {
                    while (reader.Read())
                    {
                        // The item's IsFolder flag decides the entry type of the permission's
                        // path.
                        FileSystemEntryType entryType = reader.GetValue<bool>("IsFolder") ? FileSystemEntryType.Folder : FileSystemEntryType.File;

                        yield return new ItemPermission(
                            reader.GetValue<Guid>("ItemID"),
                            new Permission(
                                new ServerPath(reader.GetValue<string>("ServerPath")),
                                entryType,
                                Identity.Create(reader.GetValue<string>("Identity")),
                                (PermissionLevel)reader.GetValue<int>("Level"),
                                reader.GetValue<bool>("IsLinked")));
                    }
                }
            }
        }

        /// <summary>
        /// Replaces an item's whole permission set: the existing rows are deleted first, then each
        /// given permission is inserted. Passing an empty sequence leaves the item with no
        /// permissions.
        /// </summary>
        public void SavePermissions(Guid itemID, IEnumerable<Permission> permissions, ITransactionAdapter transaction = null)
        {
            Guard.NotNull(permissions, "permissions");

            using (DbContext context = GetContext(transaction))
            {
                using (IDbCommand command = context.GetCommand())
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace("Deleting permissions. Item ID: {0}. Transaction ID: {1}.", itemID, GetTransactionID());
                    }

                    // The delete must come before the inserts; otherwise rows for permissions that
                    // were removed would remain beside the new ones.
                    command.CommandText = "DELETE FROM Permissions WHERE ItemID=@ItemID";
                    command.AddParameter("@ItemID", itemID);

                    command.ExecuteNonQuery();
                }

                foreach (Permission permission in permissions)
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace("Saving permission: {0}. Transaction ID: {1}.", permission, GetTransactionID());
                    }

                    // A new insert-or-replace command is created per permission on the same
                    // context, so all rows share the transaction passed in, if any.
                    using (DbInsertOrReplaceCommand insertOrReplaceCommand = context.GetInsertOrReplaceCommand("Permissions", false))
                    {
                        insertOrReplaceCommand
                            .AddColumn("ItemID", itemID)
                            .AddColumn("Identity", permission.Identity.ToString())
                            .AddColumn("Level", permission.PermissionLevel)
                            .AddColumn("IsLinked", permission.IsLinked)
                            .Execute();
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the local path prefix of every item under syncPath to destPath. It opens its
        /// own transaction and does not take a caller's transaction.
        /// </summary>
        public void RemapItems(LocalPath syncPath, LocalPath destPath)
        {
            Guard.NotNull(syncPath, "syncPath");
            Guard.NotNull(destPath, "destPath");

            using (DbContext context = GetContext())
            using (IDbTransaction transaction = context.BeginTransaction())
            {
                using (IDbCommand command = context.GetCommand())
                {
                    Logger.Debug("Remap items from {0} to {1}.", syncPath, destPath);

                    // substr is 1-based, so starting at length(@SyncFolder) + 1 keeps everything
                    // after the old prefix, and || prepends the new one. For example, with
                    // syncPath C:\Sync and destPath D:\Sync, the path C:\Sync\a.txt keeps \a.txt
                    // and becomes D:\Sync\a.txt.
                    command.CommandText = @"UPDATE Items SET LocalPath = @DestFolder || substr(LocalPath, length(@SyncFolder) + 1) WHERE LocalPath LIKE @SyncFolderLike;";

                    command.AddParameter("@SyncFolder", syncPath.ToString());
                    command.AddParameter("@DestFolder", destPath.ToString());
                    // The LIKE pattern is the sync path followed by "%", so it matches rows whose
                    // local path starts with syncPath.
                    command.AddParameter("@SyncFolderLike", syncPath + SqlLikeCharacter);

                    command.ExecuteNonQuery();
                }

                // If the update throws, this commit is skipped and the transaction is disposed
                // without being committed.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Totals LocalSize over file rows only; folders are excluded by IsFolder = 0.
        /// </summary>
        public long GetOveralFileSize()
        {
            using (DbContext context = GetContext())
            using (IDbCommand command = context.GetCommand())
            {
                Logger.Debug("Getting overall files size");

                command.CommandText = "SELECT SUM(LocalSize) FROM Items WHERE IsFolder = 0";

                object result = command.ExecuteScalar();
                long sizeOnDisk;

                // With no file rows, SUM returns SQL NULL. That usually arrives as DBNull, whose
                // ToString is empty and fails TryParse, so the method returns 0. A null result
                // also returns 0.
                if (result == null || !long.TryParse(result.ToString(), out sizeOnDisk))
                {
                    return 0;
                }

                return sizeOnDisk;
            }
        }

        /// <summary>
        /// Uses the same insert-or-replace pattern as SaveItem. Note that the grantor's identity is
        /// stored in the UserID column, and ReadShareInvitation reads it back from there.
        /// </summary>
        public void SaveShareInvitation(ShareInvitation shareInvitationDto, ITransactionAdapter transaction = null)
        {
            Guard.NotNull(shareInvitationDto, "shareInvitationDto");

            using (DbContext context = GetContext(transaction))
            using (DbInsertOrReplaceCommand insertOrReplaceCommand = context.GetInsertOrReplaceCommand("ShareInvitations", true))
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace("Saving share invitation: {0}. Transaction ID: {1}.", shareInvitationDto, GetTransactionID());
                }

                insertOrReplaceCommand
                    .AddColumn("TargetPath", shareInvitationDto.TargetPath)
                    .AddColumn("UserID", shareInvitationDto.GrantorIdentity)
                    .AddColumn("PermissionLevel", shareInvitationDto.PermissionLevel)
                    .AddColumn("IsGranteeNotified", shareInvitationDto.IsGranteeNotified)
                    .AddColumn("Date", shareInvitationDto.Date)
                    .AddColumn("Revision", shareInvitationDto.Revision);

                insertOrReplaceCommand.Execute();
            }
        }

        /// <summary>
        /// Deletes the invitation whose TargetPath matches. If no row matches, the statement simply
        /// affects no rows.
        /// </summary>
        public void DeleteShareInvitation(ServerPath targetPath, ITransactionAdapter transaction = null)
        {
            Guard.NotNull(targetPath, "targetPath");

            using (DbContext context = GetContext(transaction))
            using (IDbCommand command = context.GetCommand())
            {
                command.CommandText = @"
                        DELETE FROM ShareInvitations WHERE TargetPath = @TargetPath;";

                command.AddParameter("@TargetPath");
                command.SetParameterValue("@TargetPath", targetPath);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The same folder is passed to every schema update in ExecuteSchemaUpdate.
        /// </summary>
        protected override string GetDataFolder()
        {
            return this.configurationManager.AppDataUserDataFolderPath;
        }

        /// <summary>
        /// The stored IsFolder flag, written by SaveItem as "itemDto is FolderDto", decides which
        /// concrete DTO the row becomes.
        /// </summary>
        private static ItemDto ReadItem(DataReaderWrapper reader)
        {
            if (reader.GetValue<bool>("IsFolder"))
            {
                return ReadFolder(reader);
            }

            return ReadFile(reader);
        }

        /// <summary>
        /// PermissionLevel is read here as a byte, while GetPermissions reads its Level column as
        /// an int; each read type has to match how that column is read back.
        /// </summary>
        private static ShareInvitation ReadShareInvitation(DataReaderWrapper reader)
        {
            return new ShareInvitation(
                new ServerPath(reader.GetValue<string>("TargetPath")),
                new GuidIdentity(reader.GetValue<Guid>("UserID")),
                (PermissionLevel)reader.GetValue<byte>("PermissionLevel"),
                reader.GetValue<bool>("IsGranteeNotified"),
                reader.GetDateTime("Date"),
                reader.GetValue<long>("Revision"));
        }

        private static FileDto ReadFile(DataReaderWrapper reader)
        {
            // All three hashes are parsed from their stored strings before the DTO is built, so
            // the comparisons below can use them.
            FileHash lastSyncedVersionHash = FileHash.CreateFromString(reader.GetValue<string>("LastSyncedVersionHash"));
            FileHash serverHash = FileHash.CreateFromString(reader.GetValue<string>("ServerHash"));
            FileHash localHash = FileHash.CreateFromString(reader.GetValue<string>("LocalHash"));

            // When the == comparison holds, the server hash is set to the lastSyncedVersionHash
            // instance, so both fields refer to one object. The local hash is handled the same way
            // below.
            if (serverHash == lastSyncedVersionHash)
            {
                serverHash = lastSyncedVersionHash;
            }

            if (localHash == lastSyncedVersionHash)
            {
                localHash = lastSyncedVersionHash;
            }

            // Missing ServerSize and LocalSize values become 0. Tags and the version number are
            // restored only on the server version. The local version always gets version number 0
            // and no tags, and only the local side gets an alternate name.
            FileDto result = new FileDto
            {
                ID = reader.GetValue<Guid>("ID"),
                PathMapping = ReadPathMapping(reader),
                WasSynced = reader.GetValue<bool>("WasSynced"),
                IsSyncExplicitlyDisabled = reader.GetValue<bool>("IsSyncExplicitlyDisabled"),
                LastSyncedVersionHash = lastSyncedVersionHash,
                ServerVersion = new FileVersionDto
                {
                    State = (ItemVersionState)reader.GetValue<int>("ServerVersionState"),
                    Metadata = new FileMetadata(
                        reader.GetDateTime("ServerCreationDate"),
                        reader.GetDateTime("ServerLastModifiedDate"),
                        reader.GetValue<long?>("ServerSize") ?? 0,
                        serverHash,
                        reader.GetValue<int>("ServerVersionNumber"),
                        null,
                        reader.GetStringArrayFromJoinedString("Tags", ',')),
                    Revision = reader.GetValue<long?>("ServerItemRevision"),
                },
                LocalVersion = new FileVersionDto
                {
                    State = (ItemVersionState)reader.GetValue<int>("LocalVersionState"),
                    Metadata = new FileMetadata(
                        reader.GetDateTime("LocalCreationDate"),
                        reader.GetDateTime("LocalLastModifiedDate"),
                        reader.GetValue<long?>("LocalSize") ?? 0,
                        localHash,
                        0,
                        reader.GetValue<string>("LocalAlternateName"),
                        null),
                },
                FileSpaceID = reader.GetValue<Guid>("FileSpaceID"),
                PendingMoveToItemID = reader.GetValue<Guid?>("PendingMoveToItemID")
            };

            // A lock is rebuilt only when LockerIdentity is set. Its path comes from the item's
            // server path, since the lock columns do not store one.
            Guid? lockerIdentity = reader.GetValue<Guid?>("LockerIdentity");
            if (lockerIdentity.HasValue)
            {
                result.ServerLock = new ServerFileLock(
                    result.PathMapping.ServerPath,
                    new GuidIdentity(lockerIdentity.Value),
                    reader.GetValue<string>("LockerDisplayName"),
                    reader.GetDateTime("LockDate"));
            }

            return result;
        }

        /// <summary>
        /// Folders store only creation dates in their metadata. As with files, tags come back only
        /// on the server side and the alternate name only on the local side.
        /// </summary>
        private static FolderDto ReadFolder(DataReaderWrapper reader)
        {
            FolderDto result = new FolderDto
            {
                ID = reader.GetValue<Guid>("ID"),
                PathMapping = ReadPathMapping(reader),
                WasSynced = reader.GetValue<bool>("WasSynced"),
                IsSyncExplicitlyDisabled = reader.GetValue<bool>("IsSyncExplicitlyDisabled"),
                ServerVersion = new FolderVersionDto
                {
                    State = (ItemVersionState)reader.GetValue<int>("ServerVersionState"),
                    Metadata = new FolderMetadata(reader.GetDateTime("ServerCreationDate"), null, reader.GetStringArrayFromJoinedString("Tags", ',')),
                    Revision = reader.GetValue<long?>("ServerItemRevision")
                },

                LocalVersion = new FolderVersionDto
                {
                    State = (ItemVersionState)reader.GetValue<int>("LocalVersionState"),
                    Metadata = new FolderMetadata(reader.GetDateTime("LocalCreationDate"), reader.GetValue<string>("LocalAlternateName"), null),
                },

                FileSpaceServerRevision = reader.GetValue<long?>("FileSpaceServerRevision"),
                FileSpaceID = reader.GetValue<Guid>("FileSpaceID"),
                PendingMoveToItemID = reader.GetValue<Guid?>("PendingMoveToItemID")
            };

            // A null LinkPath column leaves LinkPath at its default instead of wrapping null in a
            // ServerPath.
            string linkPath = reader.GetValue<string>("LinkPath");
            if (linkPath != null)
            {
                result.LinkPath = new ServerPath(linkPath);
            }

            return result;
        }

        /// <summary>
        /// Both null and empty LocalPath values map to a null LocalPath, so an item without a local
        /// location comes back with only its server path.
        /// </summary>
        private static PathMapping ReadPathMapping(DataReaderWrapper reader)
        {
            string localPath = reader.GetValue<string>("LocalPath");

            return new PathMapping(
                new ServerPath(reader.GetValue<string>("ServerPath")),
                string.IsNullOrEmpty(localPath) ? null : LocalPath.Create(localPath));
        }

        /// <summary>
        /// Reads the ambient System.Transactions transaction, not the ITransactionAdapter passed to
        /// the methods, and returns an empty string when there is none. It is only used in trace
        /// messages.
        /// </summary>
        private static string GetTransactionID()
        {
            return System.Transactions.Transaction.Current != null ? System.Transactions.Transaction.Current.TransactionInformation.LocalIdentifier : string.Empty;
        }

        /// <summary>
        /// Each patch gets a new instance of its update type. Initialize must run before Execute so
        /// the update has the context, the configuration and the data folder it works with.
        /// </summary>
        private void ExecuteSchemaUpdate<T>(DbContext context) where T : SchemaUpdate, new()
        {
            T schemaUpdate = new T();

            schemaUpdate.Initialize(context, this.configurationManager, GetDataFolder());
            schemaUpdate.Execute();
        }
    }
}
