/*
 * Creates the first schema version. The Contacts table is keyed by a unique ID and has type,
 * display name, department, e-mail and job title columns, plus a unique index on ID. The
 * Organizations table has one column, which holds the revision. Department, EMail and JobTitle use
 * NOCASE collation and so compare case-insensitively, while DisplayName is required and keeps the
 * default collation.
 */
namespace Sync.Desktop.Core.Contacts.Repository.Impl
{
    public class SchemaUpdate1 : ContactListSchemaUpdate
    {
        protected override void DoExecute()
        {
            using (var command = Context.GetCommand("CREATE TABLE Contacts(" +
                                                    "ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY," +
                                                    "Type INTEGER, " +
                                                    "DisplayName  NVARCHAR(4000) NOT NULL," +
                                                    "Department  NVARCHAR(4000) COLLATE NOCASE," +
                                                    "EMail  NVARCHAR(4000) COLLATE NOCASE, " +
                                                    "JobTitle  NVARCHAR(4000) COLLATE NOCASE); " +
                                                    "CREATE UNIQUE INDEX IID ON Contacts(ID);" +
                                                    "CREATE TABLE Organizations(" +
                                                    "OrganizationRevision INTEGER);"))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
