/*
 * Adds a FileSpaceID column to Items and fills it in, then adds three nullable lock columns and
 * calls ResetServerRevisions. UpdateFileSpaceID walks rows by ascending ServerPathLevel, so every
 * file space root is recorded before any of its descendants looks it up. The sync folder and every
 * row with a LinkPath form their own file space. Every other row takes the ID of a recorded root
 * that is its ancestor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Common.Repository.Impl;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate4 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            AddFileSpaceIDColumn();
            UpdateFileSpaceID();
            AddLockColumns();
            ResetServerRevisions();
        }

        private void AddFileSpaceIDColumn()
        {
            using (IDbCommand command = Context.GetCommand(null))
            {
                command.CommandText = @"ALTER TABLE Items ADD COLUMN FileSpaceID UNIQUEIDENTIFIER NULL";
                command.ExecuteNonQuery();
            }
        }

        private void UpdateFileSpaceID()
        {
            using (IDbCommand command = Context.GetCommand(null))
            {
                // Rows with a ConflictFileHash are skipped and keep a NULL FileSpaceID; ordering
                // by ServerPathLevel makes each root come before its descendants.
                command.CommandText = "SELECT * FROM Items WHERE ConflictFileHash IS NULL ORDER BY ServerPathLevel";

                using (var reader = new DataReaderWrapper(command.ExecuteReader()))
                {
                    ServerPath syncFolderPath = ServerPath.CreateSyncFolderPath(ConfigurationManager.CurrentConfiguration.User.UserID);
                    Dictionary<ServerPath, Guid> pathToIdMap = new Dictionary<ServerPath, Guid>();

                    while (reader.Read())
                    {
                        Guid itemID = reader.GetValue<Guid>("ID");
                        ServerPath path = new ServerPath(reader.GetValue<string>("ServerPath"));
                        string linkPath = reader.GetValue<string>("LinkPath");
                        ItemVersionState serverVersionState = (ItemVersionState)reader.GetValue<int>("ServerVersionState");

                        Guid fileSpaceID;

                        if (path == syncFolderPath || linkPath != null)
                        {
                            fileSpaceID = itemID;

                            // A root whose server version does not exist still gets its own ID but
                            // is not registered, so no descendant can resolve to it.
                            // Dictionary.Add throws if two registered roots share a path.
                            if (serverVersionState != ItemVersionState.DoesNotExist)
                            {
                                pathToIdMap.Add(path, fileSpaceID);
                            }
                        }
                        else
                        {
                            // First throws InvalidOperationException when no registered root is an
                            // ancestor of the path, and that stops the update.
                            ServerPath fileSpacePath = pathToIdMap.Keys.First(path.IsDescendant);
                            fileSpaceID = pathToIdMap[fileSpacePath];
                        }

                        // Each row is updated by its own command while the reader is still open.
                        using (IDbCommand updateCommand = Context.GetCommand(null))
                        {
                            updateCommand.CommandText = @"UPDATE Items SET FileSpaceID = @FileSpaceID WHERE ID = @ID";
                            updateCommand
                                .AddParameter("@ID", itemID)
                                .AddParameter("@FileSpaceID", fileSpaceID)
                                .ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        private void AddLockColumns()
        {
            using (IDbCommand command = Context.GetCommand(null))
            {
                // One command text holds three ALTER statements; all three columns are nullable,
                // so existing rows need no values.
                command.CommandText = @"
                    ALTER TABLE Items ADD COLUMN LockerIdentity UNIQUEIDENTIFIER NULL; 
                    ALTER TABLE Items ADD COLUMN LockerDisplayName NVARCHAR(1024) NULL; 
                    ALTER TABLE Items ADD COLUMN LockDate BIGINT NULL";
                command.ExecuteNonQuery();
            }
        }
    }
}
