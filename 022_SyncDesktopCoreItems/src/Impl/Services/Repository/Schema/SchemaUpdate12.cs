/*
 * Adds a nullable Tags text column to Items. Existing rows get NULL, and the NOCASE collation
 * makes comparisons on the column ignore ASCII letter case.
 */
using Sync.Desktop.Core.Common.Repository.Impl;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate12 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            AddTagsColumn();
        }

        private void AddTagsColumn()
        {
            using (var command = Context.GetCommand())
            {
                command.CommandText = "ALTER TABLE Items ADD COLUMN Tags NVARCHAR(4000) NULL COLLATE NOCASE";

                command.ExecuteNonQuery();
            }
        }
    }
}
