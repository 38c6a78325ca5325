/*
 * Per-type persistence strategy that the repository picks by event type: one method turns a row
 * into an event, and the other builds that event's insert-or-replace command.
 */
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Notification.NotificationEvents;

namespace Sync.Desktop.Core.Notification.Impl.Repository.DbStrategies
{
    internal interface INotificationEventDbHelper
    {
        NotificationEvent ReadNotificationEvent(DataReaderWrapper dataReaderWrapper);

        DbInsertOrReplaceCommand GetInsertReplaceCommand(DbContext context, NotificationEvent notificationEvent);
    }
}
