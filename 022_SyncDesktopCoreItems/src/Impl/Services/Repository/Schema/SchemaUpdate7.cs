/*
 * Adds a ServerVersionNumber column to Items, then calls ResetServerRevisions; because the column
 * is NOT NULL, DEFAULT(0) gives every existing row the value 0.
 */
using System.Data;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate7 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            AddServerVersionNumberColumn();
            ResetServerRevisions();
        }

        private void AddServerVersionNumberColumn()
        {
            using (IDbCommand command = Context.GetCommand(null))
            {
                command.CommandText = "ALTER TABLE Items ADD COLUMN ServerVersionNumber INT NOT NULL DEFAULT(0)";
                command.ExecuteNonQuery();
            }
        }
    }
}
