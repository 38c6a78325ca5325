/*
 * Removes conflict-file rows from Items after repairing the files they stood beside. For each row
 * with a ConflictFileHash, it looks for a non-folder row at the same local path whose
 * LocalVersionState is NotMapped and sets that state to DoesNotExist. Only after the loop, and
 * only if at least one conflict row was seen, are all conflict rows deleted; the deletion has to
 * follow the loop because the loop reads those rows lazily.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NLog;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.Repository.Impl;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate6 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            // Set inside the loop, so the delete runs only when at least one conflict row was
            // read.
            bool foundConflictFiles = false;

            // GetConflictFiles is an iterator, so its reader stays open while the loop runs
            // further commands against the same Items table.
            foreach (var conflictFile in GetConflictFiles())
            {
                foundConflictFiles = true;
                Logger.Info("Found conflict file: {0}", conflictFile);

                var file = FindFileWithUnmappedLocalVersion(conflictFile.LocalPath);
                if (file != null)
                {
                    Logger.Info("Changing LocalVersionState from NotMapped to DoesNotExist for file: {0}", file);
                    SetLocalVersionStateToDoesNotExist(file.ID);
                }
            }

            if (foundConflictFiles)
            {
                Logger.Info("Deleting conflict files from DB.");
                DeleteConflictFiles();
            }
        }

        private IEnumerable<ItemInfo> GetConflictFiles()
        {
            using (IDbCommand command = Context.GetCommand(null))
            {
                command.CommandText = @"SELECT * FROM Items WHERE ConflictFileHash IS NOT NULL";

                using (var reader = new DataReaderWrapper(command.ExecuteReader()))
                {
                    while (reader.Read())
                    {
                        yield return new ItemInfo
                                         {
                                             ID = reader.GetValue<Guid>("ID"),
                                             LocalPath = LocalPath.Create(reader.GetValue<string>("LocalPath"))
                                         };
                    }
                }
            }
        }

        /// <summary>
        /// Returns only the first matching row, or null when none matches. LocalPath was declared
        /// COLLATE NOCASE, so the path comparison ignores case.
        /// </summary>
        private ItemInfo FindFileWithUnmappedLocalVersion(LocalPath path)
        {
            using (IDbCommand command = Context.GetCommand(null))
            {
                command.CommandText = @"
                    SELECT ID FROM Items 
                    WHERE LocalPath = @LocalPath AND IsFolder = 0 AND LocalVersionState = @LocalVersionState";
                // Both values are passed as parameters, so the local path text is not spliced into
                // the SQL.
                command
                    .AddParameter("@LocalPath", path)
                    .AddParameter("@LocalVersionState", ItemVersionState.NotMapped);

                using (var reader = new DataReaderWrapper(command.ExecuteReader()))
                {
                    if (reader.Read())
                    {
                        return new ItemInfo
                                    {
                                        ID = reader.GetValue<Guid>("ID"),
                                        LocalPath = path
                                    };
                    }
                }
            }

            return null;
        }

        private void SetLocalVersionStateToDoesNotExist(Guid itemID)
        {
            using (IDbCommand command = Context.GetCommand(null))
            {
                command.CommandText = @"UPDATE Items SET LocalVersionState = @LocalVersionState WHERE ID = @ID";
                command
                    .AddParameter("@ID", itemID)
                    .AddParameter("@LocalVersionState", ItemVersionState.DoesNotExist)
                    .ExecuteNonQuery();
            }
        }

        private void DeleteConflictFiles()
        {
            using (IDbCommand command = Context.GetCommand(null))
            {
                // Uses the same predicate as GetConflictFiles, so the rows the loop read are the
                // ones removed, including those that had no matching file.
                command.CommandText = "DELETE FROM Items WHERE ConflictFileHash IS NOT NULL";
                command.ExecuteNonQuery();
            }
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds only the ID and local path needed to match rows and write them to the log.
        /// </summary>
        private class ItemInfo
        {
            public Guid ID { get; set; }
            public LocalPath LocalPath { get; set; }

            public override string ToString()
            {
                return string.Format("ID: {0}, LocalPath: {1}", ID, LocalPath);
            }
        }
    }
}
