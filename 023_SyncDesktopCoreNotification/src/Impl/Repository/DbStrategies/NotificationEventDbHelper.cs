/*
 * Generic base for the per-type helpers. It opens an insert-or-replace command on
 * NotificationEvents, then lets the typed override fill the columns, with the base columns first.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Notification.NotificationEvents;

namespace Sync.Desktop.Core.Notification.Impl.Repository.DbStrategies
{
    internal abstract class NotificationEventDbHelper<T> : INotificationEventDbHelper
        where T : NotificationEvent
    {
        public abstract NotificationEvent ReadNotificationEvent(DataReaderWrapper dataReaderWrapper);

        public DbInsertOrReplaceCommand GetInsertReplaceCommand(DbContext context, NotificationEvent notificationEvent)
        {
            var command = GetNotificationInsertReplaceCommand(context);
            // The cast requires the event to be a T, and any other type throws
            // InvalidCastException. Each helper must therefore be registered only under event
            // types whose events are T.
            AddColumnsToCommand((T)notificationEvent, command);

            return command;
        }

        protected DbInsertOrReplaceCommand GetNotificationInsertReplaceCommand(DbContext context)
        {
            return context.GetInsertOrReplaceCommand("NotificationEvents");
        }

        /// <summary>
        /// Writes the four columns every row has: type, ID, state, and Revision taken from the
        /// event's DateTime.
        /// </summary>
        protected virtual void AddColumnsToCommand(T notificationEvent, DbInsertOrReplaceCommand command)
        {
            command.AddColumn("NotificationEventType", notificationEvent.NotificationEventType);
            command.AddColumn("ID", notificationEvent.Id);
            command.AddColumn("State", notificationEvent.NotificationEventState);
            command.AddColumn("Revision", notificationEvent.DateTime);
        }
    }
}
