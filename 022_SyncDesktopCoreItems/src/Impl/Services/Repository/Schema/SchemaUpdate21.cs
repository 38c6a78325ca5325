/*
 * Removes every row from ShareInvitations and leaves the table's structure as it is.
 */
namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate21 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            this.AddPendingMoveToItemIDColumn();
        }

        private void AddPendingMoveToItemIDColumn()
        {
            using (var command = this.Context.GetCommand())
            {
                // Has no WHERE clause, so all invitations are deleted.
                command.CommandText = "DELETE FROM ShareInvitations";
                command.ExecuteNonQuery();
            }
        }
    }
}
