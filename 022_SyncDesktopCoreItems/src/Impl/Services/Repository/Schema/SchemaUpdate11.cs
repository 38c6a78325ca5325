namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    /// <summary>
    /// <see cref="ISchemaContext"/> version update from version 10 to version 11
    /// Changes in the schema:
    /// 1) Increment ServerPathLevel of all items and add an index on ServerPathLevel
    /// </summary>
    public class SchemaUpdate11 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            AddServerItemRevisionColumn();
        }

        private void AddServerItemRevisionColumn()
        {
            using (var transaction = Context.BeginTransaction())
            {
                using (var command = Context.GetCommand())
                {
                    command.CommandText = "Update Items set ServerPathLevel = ServerPathLevel + 1";

                    command.ExecuteNonQuery();
                }

                using (var command = Context.GetCommand())
                {
                    command.CommandText = "CREATE INDEX ItemsServerPathLevelIndex ON Items (ServerPathLevel ASC)";

                    command.ExecuteNonQuery();
                }

                transaction.Commit();
            }
        }
    }
}
