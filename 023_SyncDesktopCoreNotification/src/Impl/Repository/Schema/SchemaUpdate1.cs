/*
 * Creates the NotificationEvents table with one row layout for every notification type. Common
 * columns are NOT NULL with default 0, and type-specific columns are nullable so each helper fills
 * only its own.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Repository.Impl;

namespace Sync.Desktop.Core.Notification.Impl.Repository.Schema
{
    public class SchemaUpdate1 : NotificationEventsSchemaUpdate
    {
        protected override void DoExecute()
        {
            using (var command = Context.GetCommand())
            {
                // Path columns use COLLATE NOCASE, so comparisons ignore letter case. Revision is
                // a BIGINT holding the event time.
                command.CommandText = @"
                    CREATE TABLE NotificationEvents(
                    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
                    NotificationEventType TINYINT NOT NULL DEFAULT(0),
                    State TINYINT NOT NULL DEFAULT(0),
                    Revision BIGINT NOT NULL DEFAULT(0),
                    UserId UNIQUEIDENTIFIER NULL,
                    PermissionLevel TINYINT NULL,
                    ServerPath NVARCHAR(4000) NULL COLLATE NOCASE,
                    LocalPath NVARCHAR(4000) NULL COLLATE NOCASE,
                    FileNotificationType TINYINT NULL,
                    IsSyncEnabled BIT NULL)
                   ;";

                command.ExecuteNonQuery();
            }
        }
    }
}
