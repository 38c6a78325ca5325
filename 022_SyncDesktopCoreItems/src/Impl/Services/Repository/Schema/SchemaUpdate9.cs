/*
 * Adds a nullable BIGINT ServerItemRevision column to Items.
 */
namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate9 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            this.AddServerItemRevisionColumn();
        }

        private void AddServerItemRevisionColumn()
        {
            using (var command = this.Context.GetCommand())
            {
                // With no default, existing rows read NULL. SchemaUpdate17 later reads and writes
                // this column as a nullable long.
                command.CommandText = "ALTER TABLE Items ADD COLUMN ServerItemRevision BIGINT NULL";
                command.ExecuteNonQuery();
            }
        }
    }
}
