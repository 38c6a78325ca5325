/*
 * Creates the Mappings table, which pairs a local path with a server path and a file-space path,
 * plus a prepared flag.
 */
using Sync.Desktop.Core.Common.Repository.Impl;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate14 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            CreateMappingsTable();
        }

        private void CreateMappingsTable()
        {
            using (var command = Context.GetCommand())
            {
                // LocalPath is the primary key with NOCASE collation, so each local path, compared
                // case-insensitively, appears in at most one row.
                command.CommandText = @"
                    CREATE TABLE Mappings(
                    LocalPath NVARCHAR(4000) NOT NULL COLLATE NOCASE PRIMARY KEY,
                    ServerPath NVARCHAR(4000) NOT NULL COLLATE NOCASE,
                    FileSpacePath NVARCHAR(4000) NOT NULL COLLATE NOCASE,
                    IsPrepared BIT NOT NULL);";
                command.ExecuteNonQuery();
            }
        }
    }
}
