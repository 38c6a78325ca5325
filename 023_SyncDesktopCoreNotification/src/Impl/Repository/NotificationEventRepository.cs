/*
 * Stores notification events in the NotificationEvents table and hands per-type row mapping to
 * helpers chosen by NotificationEventType. Saving asks the helper for the event's type to build an
 * insert-or-replace command. Reading selects all rows, reads each type byte and lets the matching
 * helper rebuild the event. Deleting runs a parameterized DELETE by ID, and the constructor
 * registers a single schema patch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Repository;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Notification.Impl.Repository.DbStrategies;
using Sync.Desktop.Core.Notification.Impl.Repository.Schema;
using Sync.Desktop.Core.Notification.NotificationEvents;

namespace Sync.Desktop.Core.Notification.Impl.Repository
{
    public class NotificationEventRepository : DbRepository, INotificationEventRepository
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by all instances and filled once in the static constructor. Five of the six event
        /// types have an entry; a type without one, such as VersionConflictResolved, makes the
        /// lookup throw KeyNotFoundException when saving or reading.
        /// </summary>
        private static readonly Dictionary<NotificationEventType, INotificationEventDbHelper> DbHelpers =
            new Dictionary<NotificationEventType, INotificationEventDbHelper>();

        private readonly IConfigurationManager configurationManager;

        static NotificationEventRepository () 
        {
            DbHelpers.Add (NotificationEventType.FileCreated, new FileNotificationDbHelper());
            // FileCreated and FileModified get separate instances of the same helper class, which
            // holds no fields, so either instance behaves the same.
            DbHelpers.Add (NotificationEventType.FileModified, new FileNotificationDbHelper());
            DbHelpers.Add (NotificationEventType.FolderCreated, new FolderNotificationDbHelper());
            DbHelpers.Add (NotificationEventType.InvitationToSharedFolder, new PermissionNotificationDbHelper());
            DbHelpers.Add (NotificationEventType.SharedFolderLinked, new ShareAcceptedNotificationDbHelper());
        }

        public NotificationEventRepository(IDbConnectionFactory dbConnectionFactory, IConfigurationManager configurationManager, ISyncIssuesTrackingService syncIssuesTrackingService)
            : base(dbConnectionFactory, "NotificationEvents")
        {
            this.configurationManager = configurationManager;
                // Patch 1 creates the table through SchemaUpdate1, and RegisterPatches hands the
                // list to the base repository.
                var patches = new[]
                {
                    new Patch(1, ExecuteSchemaUpdate<SchemaUpdate1>), 
                };

            RegisterPatches(patches);
        }

        public void SaveNotificationEvent(NotificationEvent notificationEvent, ITransactionAdapter transaction = null)
        {
            Guard.NotNull(notificationEvent, "notificationEvent");

            // The command comes from the helper for the event's type, so an unregistered type
            // fails before anything executes.
            using (var context = GetContext(transaction))
            using (var command = GetInsertOrReplaceCommand(context, notificationEvent))
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace("Saving item: {0}. Transaction ID: {1}.", notificationEvent, 0);
                }

                command.Execute();
            }
        }

        /// <summary>
        /// This is an iterator, so no query runs until enumeration starts. The context, command and
        /// reader stay open until the caller finishes or disposes the enumerator.
        /// </summary>
        public IEnumerable<NotificationEvent> GetNotificationEvents()
        {
            using (var context = GetContext())
            using (var command = context.GetCommand("SELECT * FROM NotificationEvents"))
            using (var dataReader = new DataReaderWrapper(command.ExecuteReader()))
            {
                while (dataReader.Read())
                {
                    // An unknown stored type throws mid-enumeration, after earlier events were
                    // already yielded.
                    yield return ReadNotification(dataReader);
                }
            }
        }

        public void DeleteNotificationEvent(Guid notificationEventId, ITransactionAdapter transaction = null)
        {
            using (var context = GetContext(transaction))
            using (var command = context.GetCommand())
            {
                // Deleting an ID that is not stored matches no rows and leaves the table
                // unchanged.
                command.CommandText =
                    @"
                        DELETE FROM NotificationEvents WHERE ID = @ID;";
                command.AddParameter("@ID");

                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace("Deleting Notification with ID = {0}.", notificationEventId);
                }

                command.SetParameterValue("@ID", notificationEventId);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Points the base repository at the configured per-user data folder.
        /// </summary>
        protected override string GetDataFolder()
        {
            return configurationManager.AppDataUserDataFolderPath;
        }

        private static NotificationEvent ReadNotification(DataReaderWrapper dataReaderWrapper)
        {
            // The type column is TINYINT, read as byte and cast by position, so a stored 4 yields
            // FileCreated.
            var notificationType = (NotificationEventType)dataReaderWrapper.GetValue<byte>("NotificationEventType");

            return DbHelpers[notificationType].ReadNotificationEvent(dataReaderWrapper);
        }

        private static DbInsertOrReplaceCommand GetInsertOrReplaceCommand(DbContext context, NotificationEvent notificationEvent)
        {
            return DbHelpers[notificationEvent.NotificationEventType].GetInsertReplaceCommand(context, notificationEvent);
        }

        private static void ExecuteSchemaUpdate<T>(DbContext context)
            where T : NotificationEventsSchemaUpdate, new()
        {
            // Initialize must run before Execute, which otherwise throws
            // InvalidOperationException.
            var schemaUpdate = new T();
            schemaUpdate.Initialize(context);
            schemaUpdate.Execute();
        }
    }
}
