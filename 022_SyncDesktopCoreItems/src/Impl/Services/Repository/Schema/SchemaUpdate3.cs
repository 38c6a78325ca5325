/*
 * Moves the Items table to a new layout by creating Items2, copying every old row into it with
 * translated fields, dropping Items and renaming Items2 in its place. MigrateData reads each old
 * row into an ItemV2 through ReadItemV2, maps it to an ItemV3, and inserts it with SaveItemV3.
 * Three sets carried from row to row decide which items become NotMapped on the local side. The
 * old integer Type column gives way to an IsFolder flag plus separate server and local version
 * states.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using NLog;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Repository;
using Sync.Desktop.Core.Common.Repository.Impl;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate3 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            using (IDbCommand createTable = Context.GetCommand(null))
            {
                // Path columns compare case-insensitively through COLLATE NOCASE. The migration
                // fills only some columns, so revisions, dates, sizes and hashes on both sides
                // stay NULL, and both version states get explicit values instead of DEFAULT(0).
                createTable.CommandText = @"
                    CREATE TABLE Items2(
                    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY, 
                    ServerPath NVARCHAR(4000) NOT NULL COLLATE NOCASE, 
                    ServerPathLevel INT NOT NULL, 
                    LocalPath NVARCHAR(4000) NOT NULL COLLATE NOCASE, 
                    IsFolder BIT NOT NULL, 
                    WasSynced BIT NOT NULL, 
                    LastSyncedVersionHash VARCHAR(128) NULL, 
                    ConflictFileHash VARCHAR(128) NULL, 
                    ServerRevision BIGINT NULL, 
                    PermissionLevel TINYINT NULL, 
                    ServerVersionState TINYINT NOT NULL DEFAULT(0), 
                    ServerCreationDate BIGINT NULL, 
                    ServerLastModifiedDate BIGINT NULL, 
                    ServerSize BIGINT NULL, 
                    ServerHash VARCHAR(128) NULL, 
                    LocalVersionState TINYINT NOT NULL DEFAULT(0), 
                    LocalCreationDate BIGINT NULL, 
                    LocalLastModifiedDate BIGINT NULL, 
                    LocalSize BIGINT NULL, 
                    LocalHash VARCHAR(128) NULL, 
                    LinkPath NVARCHAR(4000) NULL COLLATE NOCASE)";

                Logger.Info("Creating new table.");
                createTable.ExecuteNonQuery();
            }

            // The copy must finish before the old table is dropped; dropping first would lose
            // every row.
            MigrateData();

            using (IDbCommand dropOldTable = Context.GetCommand("DROP TABLE Items"))
            {
                Logger.Info("Dropping old table.");
                dropOldTable.ExecuteNonQuery();
            }

            // After the rename, the new layout is reachable under the old name Items.
            using (IDbCommand renameTable = Context.GetCommand("ALTER TABLE Items2 RENAME TO Items"))
            {
                Logger.Info("Renaming new table.");
                renameTable.ExecuteNonQuery();
            }
        }

        private void MigrateData()
        {
            // These sets carry facts from rows already read to rows read later, which is why the
            // order of the SELECT matters.
            HashSet<LocalPath> localPathsToConflictFiles = new HashSet<LocalPath>();
            HashSet<LocalPath> localPathsOfLinkedFolders = new HashSet<LocalPath>();
            // Holds the server paths of folders marked NotMapped. A row whose parent is in this
            // set becomes NotMapped too, and if that row is a folder it joins the set, so the
            // state spreads down a whole subtree one level at a time.
            HashSet<ServerPath> serverPathsOfUnmappedFolders = new HashSet<ServerPath>();

            var syncFolderPath = ServerPath.CreateSyncFolderPath(ConfigurationManager.CurrentConfiguration.User.UserID);

            // Ordering by ServerPathLevel puts parents before children. Within one level, Type
            // DESC puts ConflictFile (5) and SharedFolder (4) ahead of File (1) and Folder (2), so
            // their paths are already in the sets when the matching file or folder row is checked.
            using (var selectStmt = Context.GetCommand("SELECT * FROM Items ORDER BY ServerPathLevel, Type DESC"))
            using (var reader = new DataReaderWrapper(selectStmt.ExecuteReader()))
            {
                while (reader.Read())
                {
                    var itemOld = ReadItemV2(reader);
                    if (itemOld.Type == ItemV2.ItemType.ConflictFile)
                    {
                        localPathsToConflictFiles.Add(itemOld.LocalPath);
                    }
                    // Shared folders whose server path has exactly four segments are recorded by
                    // local path; a Folder row at the same local path becomes NotMapped, and these
                    // shared rows receive a LinkPath below.
                    if (itemOld.Type == ItemV2.ItemType.SharedFolder && itemOld.ServerPath.SegmentCount == 4)
                    {
                        localPathsOfLinkedFolders.Add(itemOld.LocalPath);
                    }

                    // SharedFile and ConflictFile rows become plain files, and only conflict files
                    // start with a server state of DoesNotExist.
                    var itemNew = new ItemV3
                    {
                        ID = itemOld.ID,
                        ServerPath = itemOld.ServerPath,
                        LocalPath = itemOld.LocalPath,
                        IsFolder = itemOld.Type.IsOneOf(ItemV2.ItemType.Folder, ItemV2.ItemType.SharedFolder),
                        WasSynced = itemOld.WasSynced,
                        LastSyncedVersionHash = itemOld.LastSyncedVersionHash,
                        ConflictFileHash = itemOld.ConflictFileHash,
                        ServerVersionState = itemOld.Type == ItemV2.ItemType.ConflictFile ? ItemVersionState.DoesNotExist : ItemVersionState.Exists
                    };

                    // The first matching branch wins. Example: if folder /x is NotMapped, its
                    // child /x/y, read at the next level, matches the third branch whatever its
                    // type.
                    if (itemOld.Type == ItemV2.ItemType.File && localPathsToConflictFiles.Contains(itemOld.LocalPath))
                    {
                        itemNew.LocalVersionState = ItemVersionState.NotMapped;
                    }
                    else if (itemOld.Type == ItemV2.ItemType.Folder && localPathsOfLinkedFolders.Contains(itemOld.LocalPath))
                    {
                        itemNew.LocalVersionState = ItemVersionState.NotMapped;
                    }
                    else if (serverPathsOfUnmappedFolders.Contains(itemOld.ServerPath.Parent))
                    {
                        itemNew.LocalVersionState = ItemVersionState.NotMapped;
                    }
                    else
                    {
                        itemNew.LocalVersionState = ItemVersionState.Exists;
                    }

                    // Only folders are added, because only a folder can be the parent checked in
                    // the branch above.
                    if (itemNew.LocalVersionState == ItemVersionState.NotMapped && itemNew.IsFolder)
                    {
                        serverPathsOfUnmappedFolders.Add(itemNew.ServerPath);
                    }

                    if (itemOld.Type == ItemV2.ItemType.SharedFolder && itemOld.ServerPath.SegmentCount == 4)
                    {
                        // The link path is the user's sync folder path with the last segment of
                        // the local path appended, so for a local folder named Docs it ends in
                        // Docs.
                        itemNew.LinkPath = syncFolderPath.Append(itemOld.LocalPath.Name);
                    }

                    Logger.Info(new StringBuilder()
                        .AppendLine("Migrating item:")
                        .AppendFormat("    Old: {0}", itemOld).AppendLine()
                        .AppendFormat("    New: {0}", itemNew).ToString());

                    SaveItemV3(itemNew);
                }
            }
        }

        /// <summary>
        /// Type is read as an integer and cast. A value outside ItemType casts without error,
        /// matches none of the checks in MigrateData, and so migrates as a file with both states
        /// Exists, unless its parent folder is unmapped.
        /// </summary>
        private static ItemV2 ReadItemV2(DataReaderWrapper reader)
        {
            return new ItemV2
            {
                ID = reader.GetValue<Guid>("ID"),
                ServerPath = new ServerPath(reader.GetValue<string>("ServerPath")),
                LocalPath = LocalPath.Create(reader.GetValue<string>("LocalPath")),
                Type = (ItemV2.ItemType)reader.GetValue<int>("Type"),
                WasSynced = reader.GetValue<bool>("WasSynced"),
                LastSyncedVersionHash = reader.GetValue<string>("LastSyncedVersionHash"),
                ConflictFileHash = reader.GetValue<string>("ConflictFileHash")
            };
        }

        private void SaveItemV3(ItemV3 item)
        {
            // Insert-or-replace on the ID primary key, so a repeated ID overwrites the earlier row
            // instead of failing.
            using (var insertStmt = Context.GetInsertOrReplaceCommand("Items2", false))
            {
                // ServerPathLevel is computed from the path, so the level always agrees with
                // ServerPath; every migrated row gets PermissionLevel Read.
                insertStmt
                    .AddColumn("ID", item.ID)
                    .AddColumn("ServerPath", item.ServerPath)
                    .AddColumn("ServerPathLevel", item.ServerPath.SegmentCount)
                    .AddColumn("LocalPath", item.LocalPath)
                    .AddColumn("WasSynced", item.WasSynced)
                    .AddColumn("LastSyncedVersionHash", item.LastSyncedVersionHash)
                    .AddColumn("ConflictFileHash", item.ConflictFileHash)
                    .AddColumn("PermissionLevel", PermissionLevel.Read)
                    .AddColumn("IsFolder", item.IsFolder)
                    .AddColumn("ServerVersionState", item.ServerVersionState)
                    .AddColumn("LocalVersionState", item.LocalVersionState)
                    .AddColumn("LinkPath", item.LinkPath)
                    .Execute();
            }
        }

        /// <summary>
        /// Mirrors the columns of the old Items row that the migration uses; the enum numbers are
        /// the integers stored in its Type column.
        /// </summary>
        private class ItemV2
        {
            public enum ItemType
            {
                File = 1,
                Folder = 2,
                SharedFile = 3,
                SharedFolder = 4,
                ConflictFile = 5
            }

            public Guid ID { get; set; }
            public ServerPath ServerPath { get; set; }
            public LocalPath LocalPath { get; set; }
            public ItemType Type { get; set; }
            public bool WasSynced { get; set; }
            public string LastSyncedVersionHash { get; set; }
            public string ConflictFileHash { get; set; }

            public override string ToString()
            {
                return string.Format(
                    "ID: {0}, ServerPath: {1}, LocalPath: {2}, Type: {3}, WasSynced: {4}, LastSyncedVersionHash: {5}, ConflictFileHash: {6}", 
                    ID, ServerPath, LocalPath, Type, WasSynced, LastSyncedVersionHash, ConflictFileHash);
            }
        }

        /// <summary>
        /// Mirrors the columns that the migration writes to Items2; its ToString output goes to the
        /// migration log.
        /// </summary>
        private class ItemV3
        {
            public Guid ID { get; set; }
            public ServerPath ServerPath { get; set; }
            public LocalPath LocalPath { get; set; }
            public bool IsFolder { get; set; }
            public bool WasSynced { get; set; }
            public string LastSyncedVersionHash { get; set; }
            public string ConflictFileHash { get; set; }
            public ServerPath LinkPath { get; set; }
            public ItemVersionState ServerVersionState { get; set; }
            public ItemVersionState LocalVersionState { get; set; }

            public override string ToString()
            {
                return string.Format(
                    "ID: {0}, ServerPath: {1}, LocalPath: {2}, IsFolder: {3}, WasSynced: {4}, LastSyncedVersionHash: {5}, ConflictFileHash: {6}, LinkPath: {7}, ServerVersionState: {8}, LocalVersionState: {9}", 
                    ID, ServerPath, LocalPath, IsFolder, WasSynced, LastSyncedVersionHash, ConflictFileHash, LinkPath, ServerVersionState, LocalVersionState);
            }
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
