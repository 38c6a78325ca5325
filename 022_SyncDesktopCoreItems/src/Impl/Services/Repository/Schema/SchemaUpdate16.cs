/*
 * Rebuilds the Mappings table with a new MappingState column by copying it through a temporary
 * table, all inside one transaction. It creates Mappings_TMP, copies every row into it, drops
 * Mappings and renames the copy to Mappings. Each step depends on the one before it, so the order
 * in DoExecute must stay as written.
 */
namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate16 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            using (var transaction = this.Context.BeginTransaction())
            {
                // The new table must exist before the copy, and the old table must be dropped
                // before the rename can take the name Mappings.
                this.CreateTableMappingStateColumn();
                this.MigrateData();
                this.DropOldTable();
                this.RenameTempTable();

                transaction.Commit();
            }
        }

        private void RenameTempTable()
        {
            using (var command = this.Context.GetCommand("ALTER TABLE Mappings_TMP RENAME TO Mappings"))
            {
                command.ExecuteNonQuery();
            }
        }

        private void MigrateData()
        {
            using (var command = this.Context.GetCommand())
            {
                // The INSERT has no column list, so it needs Mappings to have the same four
                // columns, in the same order, as Mappings_TMP: LocalPath, ServerPath,
                // FileSpacePath and MappingState. Otherwise the statement fails.
                command.CommandText = "INSERT INTO Mappings_TMP SELECT * FROM Mappings;";
                command.ExecuteNonQuery();
            }
        }

        private void DropOldTable()
        {
            using (var command = this.Context.GetCommand("DROP TABLE Mappings"))
            {
                command.ExecuteNonQuery();
            }
        }

        private void CreateTableMappingStateColumn()
        {
            using (var command = this.Context.GetCommand())
            {
                // LocalPath becomes the case-insensitive primary key, so two rows whose local
                // paths differ only in letter case cannot both be copied across.
                command.CommandText =
                    @"
                    CREATE TABLE Mappings_TMP(
                    LocalPath NVARCHAR(4000) NOT NULL COLLATE NOCASE PRIMARY KEY,
                    ServerPath NVARCHAR(4000) NOT NULL COLLATE NOCASE,
                    FileSpacePath NVARCHAR(4000) NOT NULL COLLATE NOCASE,
                    MappingState INT NOT NULL);";

                command.ExecuteNonQuery();
            }
        }
    }
}
