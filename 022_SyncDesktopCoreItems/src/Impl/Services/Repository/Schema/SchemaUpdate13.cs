/*
 * Creates the ShareInvitations table, one row per target path, holding the user, the permission
 * level, a notification flag, a date and a revision.
 */
using Sync.Desktop.Core.Common.Repository.Impl;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate13 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            CreatePermissionsTable();
        }

        private void CreatePermissionsTable()
        {
            using (var command = Context.GetCommand())
            {
                // TargetPath is a case-insensitive primary key, so two invitations whose paths
                // differ only in letter case cannot both be stored.
                command.CommandText = @"
                    CREATE TABLE ShareInvitations(
                    TargetPath NVARCHAR(4000) NOT NULL COLLATE NOCASE PRIMARY KEY, 
                    UserID UNIQUEIDENTIFIER NOT NULL, 
                    PermissionLevel TINYINT NOT NULL, 
                    IsGranteeNotified BIT NOT NULL,
                    Date BIGINT NOT NULL,
                    Revision BIGINT NOT NULL);";

                command.ExecuteNonQuery();
            }
        }
    }
}
