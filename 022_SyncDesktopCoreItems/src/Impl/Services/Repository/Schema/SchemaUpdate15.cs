/*
 * Rebuilds the Items table so that LocalPath accepts NULL. The old table is renamed aside, a new
 * one is created, the rows are copied across and the old copy is dropped. SQLite's ALTER TABLE
 * cannot change an existing column's constraints, which is why the table is recreated instead.
 */
using Sync.Desktop.Core.Common.Repository.Impl;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate15 : SchemaUpdate
    {
        public void RenameTable()
        {

            using (var command = Context.GetCommand())
            {
                // Renaming keeps the existing rows available as Items_TEMP for MoveData while the
                // name Items is reused for the new table.
                command.CommandText = "ALTER TABLE Items RENAME TO Items_TEMP;";

                command.ExecuteNonQuery();
            }
        }

        public void CreateNewTableWithNullLocalPath()
        {
            using (var command = Context.GetCommand())
            {
                // MoveData copies with INSERT ... SELECT *, which matches columns by position.
                // This column list must therefore keep the same count and order as the table being
                // replaced; a mismatch makes the insert fail or puts values into the wrong
                // columns.
                command.CommandText = @"CREATE TABLE " +
                         "Items " +
                         "(ID UNIQUEIDENTIFIER PRIMARY KEY  NOT NULL " +
                         ",ServerPath NVARCHAR(4000) NOT NULL " +
                         ",ServerPathLevel INT NOT NULL " +
                         ",LocalPath NVARCHAR(4000) NULL  DEFAULT (null) " +
                         ",IsFolder BIT NOT NULL " +
                         ",WasSynced BIT NOT NULL " +
                         ",LastSyncedVersionHash VARCHAR(128)" +
                         ",ConflictFileHash VARCHAR(128)" +
                         ",FileSpaceServerRevision BIGINT" +
                         ",PermissionLevel TINYINT" +
                         ",ServerVersionState TINYINT NOT NULL  DEFAULT (0) " +
                         ",ServerCreationDate BIGINT, " +
                         "ServerLastModifiedDate BIGINT," +
                         "ServerSize BIGINT," +
                         "ServerHash VARCHAR(128), " +
                         "LocalVersionState TINYINT NOT NULL  DEFAULT (0) " +
                         ",LocalCreationDate BIGINT, " +
                         "LocalLastModifiedDate BIGINT," +
                         "LocalSize BIGINT," +
                         "LocalHash VARCHAR(128), " +
                         "LinkPath NVARCHAR(4000)," +
                         "FileSpaceID UNIQUEIDENTIFIER," +
                         "LockerIdentity UNIQUEIDENTIFIER," +
                         "LockerDisplayName NVARCHAR(1024)," +
                         "LockDate BIGINT," +
                         "ServerVersionNumber INT NOT NULL  DEFAULT (0) " +
                         ",IsSyncExplicitlyDisabled BIT NOT NULL  DEFAULT (0) " +
                         ",ServerItemRevision BIGINT," +
                         "Tags NVARCHAR(4000))";

                command.ExecuteNonQuery();
            }
        }

        protected override void DoExecute()
        {
            // The steps run in a fixed order inside one transaction. The rename must come first to
            // free the name Items, the copy needs both tables to exist, and the drop must wait
            // until the copy has finished.
            using (var transaction = Context.BeginTransaction())
            {
                RenameTable();
                CreateNewTableWithNullLocalPath();
                MoveData();
                DropTempTable();

                transaction.Commit();
            }
        }

        private void DropTempTable()
        {
            using (var command = Context.GetCommand())
            {
                command.CommandText = "DROP TABLE Items_TEMP;";

                command.ExecuteNonQuery();
            }
        }

        private void MoveData()
        {
            using (var command = Context.GetCommand())
            {
                command.CommandText = "INSERT INTO Items SELECT * FROM Items_TEMP;";

                command.ExecuteNonQuery();
            }
        }
    }
}
