/*
 * Adds a nullable LocalAlternateName column of up to 255 characters to Items, compared
 * case-insensitively; existing rows start with NULL.
 */
using Sync.Desktop.Core.Common.Repository.Impl;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate24 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            AddLocalAlternateNameColumn();
        }

        private void AddLocalAlternateNameColumn()
        {
            using (var command = Context.GetCommand())
            {
                command.CommandText = "ALTER TABLE Items ADD COLUMN LocalAlternateName NVARCHAR(255) NULL COLLATE NOCASE";

                command.ExecuteNonQuery();
            }
        }
    }
}
