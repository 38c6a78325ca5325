/*
 * Adds a nullable PendingMoveToItemID column to Items.
 */
namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate20 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            this.AddPendingMoveToItemIDColumn();
        }

        private void AddPendingMoveToItemIDColumn()
        {
            using (var command = this.Context.GetCommand())
            {
                // No default is given, so every existing row reads NULL in the new column.
                command.CommandText = "ALTER TABLE Items ADD COLUMN PendingMoveToItemID UNIQUEIDENTIFIER NULL";
                command.ExecuteNonQuery();
            }
        }
    }
}
