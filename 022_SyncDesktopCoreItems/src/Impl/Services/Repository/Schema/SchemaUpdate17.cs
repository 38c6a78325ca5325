/*
 * Moves the folder stored at ServerPathLevel 3 under a new file-space folder, all inside one
 * transaction. If no such row exists, it commits and changes nothing. Otherwise it inserts a
 * folder for the parent server path that acts as its own file space, adds OtherUsers and Archive
 * folders next to the sync folder, and rewrites the sync folder to point at the new file space. It
 * then repoints every Items row and Mappings row that referred to the old sync folder. All new
 * rows are built from copies of the sync folder read at the start.
 */
namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    using System;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Common.Repository.Impl;
    using Sync.Desktop.Core.Items.Dto;

    public class SchemaUpdate17 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            using (var transaction = this.Context.BeginTransaction())
            {
                // Only the first row at level 3 is read. With no ORDER BY, the row SQLite returns
                // first is the one used when several rows sit at that level.
                FolderDto fileSyncFolder = this.ReadFileSyncFolder();

                if (fileSyncFolder == null)
                {
                    // An empty result means there is nothing to migrate, so the transaction is
                    // committed without any changes.
                    transaction.Commit();
                    return;
                }

                // Runs first because every later step needs the new folder's ID and server path.
                FolderDto fileSpaceFolder = this.CreateFileSpaceFolder(fileSyncFolder);

                this.CreateTopLevelFolders(fileSyncFolder, fileSpaceFolder);
                this.UpdateSyncFolder(fileSyncFolder, fileSpaceFolder);
                // Runs after UpdateSyncFolder has saved the sync folder with its new FileSpaceID.
                // Only rows that still hold the old sync folder's ID are repointed, which leaves
                // the new rows alone.
                this.UpdateItemsInFileSync(fileSyncFolder, fileSpaceFolder);
                this.UpdateFileSyncMappings(fileSyncFolder, fileSpaceFolder);

                transaction.Commit();
            }
        }

        /// <summary>
        /// A null or empty LocalPath column becomes a null local path in the mapping instead of an
        /// empty path.
        /// </summary>
        private static PathMapping ReadPathMapping(DataReaderWrapper reader)
        {
            string localPath = reader.GetValue<string>("LocalPath");

            var pathMapping = new PathMapping(
                new ServerPath(reader.GetValue<string>("ServerPath")), string.IsNullOrEmpty(localPath) ? null : LocalPath.Create(localPath));

            return pathMapping;
        }

        /// <summary>
        /// Copies field by field, building a new PathMapping and new version objects, so callers
        /// can replace parts of the copy without touching the source. The middle FolderMetadata
        /// argument is always null here, so whatever the source held in that slot is not carried
        /// over. The Tags value is handed to the copy as it is.
        /// </summary>
        private static FolderDto CopyFolder(FolderDto sourceFolder)
        {
            return new FolderDto
                       {
                           ID = sourceFolder.ID,
                           PathMapping = new PathMapping(sourceFolder.PathMapping.ServerPath, sourceFolder.PathMapping.LocalPath),
                           ServerFileSpacePath = sourceFolder.ServerFileSpacePath,
                           ServerVersion =
                               new FolderVersionDto
                                   {
                                       Metadata = new FolderMetadata(
                                           sourceFolder.ServerVersion.Metadata.CreationDate,
                                           null,
                                           sourceFolder.ServerVersion.Metadata.Tags),
                                       Revision = sourceFolder.ServerVersion.Revision,
                                       State = sourceFolder.ServerVersion.State
                                   },
                           LocalVersion =
                               new FolderVersionDto
                                   {
                                       Metadata = new FolderMetadata(
                                           sourceFolder.LocalVersion.Metadata.CreationDate,
                                           null,
                                           sourceFolder.LocalVersion.Metadata.Tags),
                                       Revision = sourceFolder.LocalVersion.Revision,
                                       State = sourceFolder.LocalVersion.State
                                   },
                           WasSynced = sourceFolder.WasSynced,
                           FileSpaceID = sourceFolder.FileSpaceID,
                           IsSyncExplicitlyDisabled = sourceFolder.IsSyncExplicitlyDisabled,
                           FileSpaceServerRevision = sourceFolder.FileSpaceServerRevision,
                           LinkPath = sourceFolder.LinkPath
                       };
        }

        /// <summary>
        /// Example: with the sync folder at a three-segment path /x/y/z, every mapping whose
        /// FileSpacePath is /x/y/z gets FileSpacePath /x/y, the new file-space folder's path.
        /// </summary>
        private void UpdateFileSyncMappings(FolderDto syncFolder, FolderDto fileSpace)
        {
            using (var command = this.Context.GetCommand())
            {
                command.CommandText = "UPDATE Mappings SET FileSpacePath = @FileSpacePath WHERE FileSpacePath = @FileSyncPath;";
                command.AddParameter("@FileSpacePath", fileSpace.PathMapping.ServerPath);
                command.AddParameter("@FileSyncPath", syncFolder.PathMapping.ServerPath);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Any item that used the old sync folder's ID as its file space now uses the new
        /// file-space folder's ID.
        /// </summary>
        private void UpdateItemsInFileSync(FolderDto syncFolder, FolderDto fileSpace)
        {
            using (var command = this.Context.GetCommand())
            {
                command.CommandText = "UPDATE Items SET FileSpaceID = @FileSpaceId WHERE FileSpaceID = @FileSyncId;";
                command.AddParameter("@FileSpaceId", fileSpace.ID);
                command.AddParameter("@FileSyncId", syncFolder.ID);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes one folder row through an insert-or-replace command on Items. ServerPathLevel
        /// comes from the path's SegmentCount, so the level always matches the stored path.
        /// IsFolder is always true. Tags are joined with commas, which matches the comma split in
        /// ReadFileSyncFolder, and null tags stay NULL. UpdateSyncFolder keeps the original ID, so
        /// its save targets the row that already exists.
        /// </summary>
        private void SaveFolder(FolderDto folderDto)
        {
            using (var cmd = this.Context.GetInsertOrReplaceCommand("Items", true))
            {
                cmd.AddColumn("ID", folderDto.ID)
                    .AddColumn("ServerPath", folderDto.PathMapping.ServerPath)
                    .AddColumn("ServerPathLevel", folderDto.PathMapping.ServerPath.SegmentCount)
                    .AddColumn("LocalPath", folderDto.PathMapping.LocalPath)
                    .AddColumn("ServerVersionState", folderDto.ServerVersion.State)
                    .AddColumn("LocalVersionState", folderDto.LocalVersion.State)
                    .AddColumn("WasSynced", folderDto.WasSynced)
                    .AddColumn("IsFolder", true)
                    .AddColumn("FileSpaceID", folderDto.FileSpaceID)
                    .AddColumn("IsSyncExplicitlyDisabled", folderDto.IsSyncExplicitlyDisabled)
                    .AddColumn("ServerItemRevision", folderDto.ServerVersion.Revision)
                    .AddColumn(
                        "Tags",
                        folderDto.ServerVersion.Metadata.Tags != null ? string.Join(",", folderDto.ServerVersion.Metadata.Tags) : null)
                    .AddColumn("ServerCreationDate", folderDto.ServerVersion.Metadata.CreationDate)
                    .AddColumn("LocalCreationDate", folderDto.LocalVersion.Metadata.CreationDate)
                    .AddColumn("FileSpaceServerRevision", folderDto.FileSpaceServerRevision)
                    .AddColumn("LinkPath", folderDto.LinkPath);

                cmd.Execute();
            }
        }

        /// <summary>
        /// Keeps the sync folder's ID, path and versions, but moves it under the new file space and
        /// clears FileSpaceServerRevision.
        /// </summary>
        private void UpdateSyncFolder(FolderDto syncFolder, FolderDto fileSpace)
        {
            FolderDto copiedSyncFolder = CopyFolder(syncFolder);
            copiedSyncFolder.FileSpaceID = fileSpace.ID;
            copiedSyncFolder.FileSpaceServerRevision = null;

            this.SaveFolder(copiedSyncFolder);
        }

        /// <summary>
        /// Both folders become siblings of the sync folder under the parent path that the new
        /// file-space folder covers.
        /// </summary>
        private void CreateTopLevelFolders(FolderDto syncFolder, FolderDto fileSpace)
        {
            this.CreateTopLevelFolderAndSave(syncFolder, fileSpace, TopLevelFoldersName.OtherUsers);
            this.CreateTopLevelFolderAndSave(syncFolder, fileSpace, TopLevelFoldersName.Archive);
        }

        private void CreateTopLevelFolderAndSave(FolderDto syncFolder, FolderDto fileSpace, TopLevelFoldersName topLevelFolderName)
        {
            FolderDto copiedSyncFolder = CopyFolder(syncFolder);

            // A fresh ID makes the save insert a new row instead of replacing the sync folder it
            // was copied from.
            copiedSyncFolder.ID = Guid.NewGuid();

            // Example: for the sync folder /x/y/z, the path is /x/y with the enum's string value
            // appended. The local path is null, so the folder starts with no local location.
            copiedSyncFolder.PathMapping = new PathMapping(syncFolder.PathMapping.ServerPath.Parent.Append(topLevelFolderName.GetStringValue()), null);
            copiedSyncFolder.FileSpaceID = fileSpace.ID;
            copiedSyncFolder.FileSpaceServerRevision = null;

            // The new folder starts unsynced. Its local version has only a DateTime.MinValue
            // creation date and a default state, and its server version is marked Exists with the
            // sync folder's server creation date and no tags.
            copiedSyncFolder.WasSynced = false;
            copiedSyncFolder.LocalVersion = new FolderVersionDto { Metadata = new FolderMetadata(DateTime.MinValue.ToUniversalTime(), null, null) };
            copiedSyncFolder.ServerVersion = new FolderVersionDto
                                                 {
                                                     Metadata =
                                                         new FolderMetadata(syncFolder.ServerVersion.Metadata.CreationDate, null, null),
                                                     State = ItemVersionState.Exists
                                                 };

            this.SaveFolder(copiedSyncFolder);
        }

        /// <summary>
        /// Builds the file-space root from a copy of the sync folder and saves it before returning
        /// it, so later steps can use its ID.
        /// </summary>
        private FolderDto CreateFileSpaceFolder(FolderDto syncFolder)
        {
            FolderDto copiedSyncFolder = CopyFolder(syncFolder);

            copiedSyncFolder.ID = Guid.NewGuid();
            // Setting FileSpaceID to the row's own ID makes the folder its own file space. It must
            // run after the new Guid is assigned.
            copiedSyncFolder.FileSpaceID = copiedSyncFolder.ID;
            // Uses the sync folder's parent path with no local path. Example: the sync folder
            // /x/y/z gives a file-space folder at /x/y.
            copiedSyncFolder.PathMapping = new PathMapping(syncFolder.PathMapping.ServerPath.Parent, null);
            copiedSyncFolder.LocalVersion = new FolderVersionDto { Metadata = new FolderMetadata(DateTime.MinValue.ToUniversalTime(), null, null) };
            copiedSyncFolder.ServerVersion = new FolderVersionDto
                                                 {
                                                     Metadata =
                                                         new FolderMetadata(syncFolder.ServerVersion.Metadata.CreationDate, null, null),
                                                     State = ItemVersionState.Exists
                                                 };
            copiedSyncFolder.WasSynced = false;

            this.SaveFolder(copiedSyncFolder);
            return copiedSyncFolder;
        }

        /// <summary>
        /// Reads at most one row. It returns null when no item sits at level 3, which DoExecute
        /// treats as nothing to migrate.
        /// </summary>
        private FolderDto ReadFileSyncFolder()
        {
            using (var cmd = this.Context.GetCommand())
            {
                cmd.CommandText = "SELECT * FROM Items WHERE ServerPathLevel = 3";

                using (var dr = new DataReaderWrapper(cmd.ExecuteReader()))
                {
                    if (dr.Read())
                    {
                        // The local version gets no tags and no revision, the server version's
                        // tags are split on commas, and a null LinkPath column stays null instead
                        // of becoming a ServerPath.
                        var folderDto = new FolderDto
                                            {
                                                ID = dr.GetValue<Guid>("ID"),
                                                PathMapping = ReadPathMapping(dr),
                                                WasSynced = dr.GetValue<bool>("WasSynced"),
                                                IsSyncExplicitlyDisabled = dr.GetValue<bool>("IsSyncExplicitlyDisabled"),
                                                ServerVersion =
                                                    new FolderVersionDto
                                                        {
                                                            State =
                                                                (ItemVersionState)
                                                                dr.GetValue<int>("ServerVersionState"),
                                                            Metadata =
                                                                new FolderMetadata(
                                                                dr.GetDateTime("ServerCreationDate"),
                                                                null,
                                                                dr.GetStringArrayFromJoinedString("Tags", ',')),
                                                            Revision = dr.GetValue<long?>("ServerItemRevision")
                                                        },
                                                LocalVersion =
                                                    new FolderVersionDto
                                                        {
                                                            State =
                                                                (ItemVersionState)
                                                                dr.GetValue<int>("LocalVersionState"),
                                                            Metadata =
                                                                new FolderMetadata(
                                                                dr.GetDateTime("LocalCreationDate"),
                                                                null,
                                                                null)
                                                        },
                                                FileSpaceServerRevision = dr.GetValue<long?>("FileSpaceServerRevision"),
                                                FileSpaceID = dr.GetValue<Guid>("FileSpaceID"),
                                                LinkPath = dr.GetValue<string>("LinkPath") is string linkPath ? new ServerPath(linkPath) : null
                                            };

                        return folderDto;
                    }

                    return null;
                }
            }
        }
    }
}
