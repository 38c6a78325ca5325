/*
 * Adds the IsSyncExplicitlyDisabled flag to Items; DEFAULT(0) gives every existing row false,
 * which the NOT NULL constraint needs when the column is added.
 */
using System.Data;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate8 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            AddIsSyncExplicitlyDisabledColumn();
        }

        private void AddIsSyncExplicitlyDisabledColumn()
        {
            using (IDbCommand command = Context.GetCommand(null))
            {
                command.CommandText = "ALTER TABLE Items ADD COLUMN IsSyncExplicitlyDisabled BIT NOT NULL DEFAULT(0)";
                command.ExecuteNonQuery();
            }
        }
    }
}
