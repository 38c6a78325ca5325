/*
 * Clears FileSpaceServerRevision on one Items row at ServerPathLevel 2, inside a transaction.
 */
namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate18 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            using (var transaction = this.Context.BeginTransaction())
            {
                using (var command = this.Context.GetCommand())
                {
                    // LIMIT 1 without ORDER BY means that if several rows share level 2, only the
                    // one SQLite returns first is changed. If none exist, nothing is changed.
                    command.CommandText =
                        "UPDATE  Items SET FileSpaceServerRevision = NULL WHERE ID IN (SELECT ID FROM Items WHERE ServerPathLevel = 2 LIMIT 1);";

                    command.ExecuteNonQuery();
                }

                transaction.Commit();
            }
        }
    }
}
