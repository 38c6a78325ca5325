/*
 * Creates the Permissions table, keyed by item and identity with an index on ItemID, clears
 * PermissionLevel on every Items row, and then calls ResetServerRevisions.
 */
using System.Data;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate5 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            CreatePermissionsTable();
            ResetPermissionLevel();
            ResetServerRevisions();
        }

        private void CreatePermissionsTable()
        {
            using (IDbCommand command = Context.GetCommand(null))
            {
                // The composite primary key allows one row per identity for each item, and the
                // separate index covers lookups by ItemID alone.
                command.CommandText = @"
                    CREATE TABLE Permissions(
                    ItemID UNIQUEIDENTIFIER NOT NULL, 
                    Identity NVARCHAR(512) NOT NULL, 
                    Level TINYINT NULL, 
                    IsLinked BIT NOT NULL,
                    PRIMARY KEY (ItemID, Identity));
                    CREATE INDEX PermissionsItemIDIndex ON Permissions(ItemID)";
                command.ExecuteNonQuery();
            }
        }

        private void ResetPermissionLevel()
        {
            using (IDbCommand command = Context.GetCommand(null))
            {
                // There is no WHERE clause, so the level of every row becomes NULL.
                command.CommandText = "UPDATE Items SET PermissionLevel = NULL";
                command.ExecuteNonQuery();
            }
        }
    }
}
