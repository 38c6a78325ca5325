/*
 * Adds a PermissionLevel column to Items. Existing rows, and inserts that leave it out, get 1 from
 * the DEFAULT clause.
 */
namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate2 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            using (var command = this.Context.GetCommand())
            {
                command.CommandText = "ALTER TABLE Items ADD COLUMN PermissionLevel TINYINT DEFAULT(1)";
                command.ExecuteNonQuery();
            }
        }
    }
}
