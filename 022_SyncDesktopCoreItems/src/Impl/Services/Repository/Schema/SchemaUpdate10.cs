namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    /// <summary>
    /// <see cref="ISchemaContext"/> version update from version 9 to version 10
    /// Changes in the schema:
    /// 1) Rename ServerVersion column to FileSpaceServerRevision 
    /// </summary>
    public class SchemaUpdate10 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            RenameServerVersionColumn();
        }

        private void RenameServerVersionColumn()
        {
            using (var transaction = Context.BeginTransaction())
            {
                base.SetSchemaWritable();

                // rename column
                ReplaceColumnNameInScemaSql();

                base.SetSchemaNonWritable();

                transaction.Commit();
            }
        }

        /// <summary>
        /// Replace sql text to rename column
        /// </summary>
        private void ReplaceColumnNameInScemaSql()
        {
            using (var command = Context.GetCommand())
            {
                command.CommandText = "UPDATE sqlite_master SET SQL=REPLACE(SQL, 'ServerRevision', 'FileSpaceServerRevision') WHERE name='Items'";

                command.ExecuteNonQuery();
            }
        }
    }
}
