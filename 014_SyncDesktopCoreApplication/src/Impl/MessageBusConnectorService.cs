/*
 * Keeps the message bus client connected while the service runs. Start subscribes to disconnection
 * and network events, schedules a recurring connection task with no initial delay, then waits
 * about five seconds for the client to report Connected, only logging if it does not. The
 * recurring task is created with a 5 second minimum delay, a multiplier of 2 and a 5 minute cap.
 * Each run calls EstablisMessageBusConnection, which cancels the recurring item once the client is
 * connected, stops it when the websocket can no longer be recreated, and otherwise connects and
 * blocks until the attempt ends. An authentication failure raises InvalidCredentials. Stop
 * detaches the handlers, stops the task group and disconnects with a 5 second limit.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Services;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Threading;
using NLog;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using Sync.Server.WebServices.StorageService.Client.MessageBus;

namespace Sync.Desktop.Core.Application.Impl
{
    public class MessageBusConnectorService : Service, IMessageBusConnectorService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly TimeSpan StartupConnectionDelay = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan ShutdownDisconnectionDelay = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan ReconnectionMinDelay = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan ReconnectionMaxDelay = TimeSpan.FromMinutes(5);
        private const int ReconnectionDelayMultiplier = 2;
        private readonly IMessageBusClient messageBusClient;
        private readonly ITaskScheduler taskScheduler;
        private readonly INetworkConnectionStateNotifier networkConnectionStateNotifier;
        private readonly object syncRoot = new object();
        /// <summary>
        /// The pending recurring connection task, or null when none is scheduled. Guarded by
        /// syncRoot; ScheduleConnectionTask adds a new task only while this is null, so a
        /// disconnect during a pending retry does not stack a second one.
        /// </summary>
        private IScheduleItem connectorTaskScheduledItem;

        public MessageBusConnectorService(
            IMessageBusClient messageBusClient,
            ITaskScheduler taskScheduler,
            INetworkConnectionStateNotifier networkConnectionStateNotifier)
        {
            Guard.NotNull(messageBusClient, "messageBusClient");
            Guard.NotNull(taskScheduler, "taskScheduler");
            Guard.NotNull(networkConnectionStateNotifier, "networkConnectionStateNotifier");

            this.messageBusClient = messageBusClient;
            this.taskScheduler = taskScheduler;
            this.networkConnectionStateNotifier = networkConnectionStateNotifier;
        }

        /// <summary>
        /// Raised from the ConnectAsync continuation when the connect failure's inner exception is
        /// an AuthenticationException. That run then returns without any further handling.
        /// </summary>
        public event EventHandler InvalidCredentials;

        #region Service implementation

        protected override void DoStart()
        {
            messageBusClient.Disconnected += MessageBusClientOnDisconnected;
            networkConnectionStateNotifier.NetworkConnectionEstablished += NetworkConnectionEstablished;
            ScheduleConnectionTask(TimeSpan.Zero);

            #region TimeoutTask

            // Polls the client state, passing 100 attempts at an interval of 5000 ms / 100 = 50
            // ms, which together span StartupConnectionDelay. If the client is still not
            // connected, start still completes and connection keeps being retried by the scheduled
            // task.
            if (!Wait.Until(
                    () => messageBusClient.State == MessageBusClientState.Connected,
                    100,
                    TimeSpan.FromMilliseconds(StartupConnectionDelay.TotalMilliseconds / 100)))
            {
                Logger.Debug("Message bus was not initialized after {0}.", StartupConnectionDelay);
            }

            #endregion TimeoutTask
        }

        protected override void DoStop()
        {
            messageBusClient.Disconnected -= MessageBusClientOnDisconnected;
            networkConnectionStateNotifier.NetworkConnectionEstablished -= NetworkConnectionEstablished;
            // Stopping the group halts both the recurring task and any one-off task added by
            // NetworkConnectionEstablished. Clearing the field afterwards lets a later start
            // schedule again, since ScheduleConnectionTask requires it to be null.
            taskScheduler.StopTasksByGroup(this.DefaultTaskGroupID);
            lock (this.syncRoot)
            {
                connectorTaskScheduledItem = null;
            }

            if (messageBusClient.State == MessageBusClientState.Connected)
            {
                try
                {
                    // Wait with a timeout returns false if the disconnect has not finished within
                    // 5 seconds. A faulted disconnect surfaces here as an exception and is caught
                    // below, so stop itself does not throw.
                    if (!messageBusClient.DisconnectAsync().Wait(ShutdownDisconnectionDelay))
                    {
                        Logger.Warn("Failed to disconnect message bus in time.");
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Failed to disconnect from message bus on stop.");
                }
            }
            else
            {
                Logger.Debug("Message bus was not connected.");
            }
        }

        #endregion Service implementation

        private void NetworkConnectionEstablished(object sender, EventArgs e)
        {
            Logger.Debug("Network connection established");

            // Only a fully Disconnected client triggers an immediate attempt. This one-off task is
            // not stored in connectorTaskScheduledItem, so it can run alongside a pending
            // recurring retry.
            if (messageBusClient.State == MessageBusClientState.Disconnected)
            {
                #region Message bus was not CONNECTED

                Logger.Debug("Network connection state changed. Will try to reconnect to message bus.");
                taskScheduler.AddTask(new EstablishMessageBusConnectionTask(this), this.DefaultTaskGroupID, TimeSpan.Zero);

                #endregion Message bus was not CONNECTED
            }
        }

        private void MessageBusClientOnDisconnected(object sender, EventArgs eventArgs)
        {
            Logger.Debug("Message bus is disconnected");
            // After a disconnect, the first retry waits ReconnectionMinDelay (5 s).
            ScheduleConnectionTask(ReconnectionMinDelay);
        }

        private void ScheduleConnectionTask(TimeSpan delay)
        {
            lock (this.syncRoot)
            {
                // Scheduling is refused once the service is stopping or stopped. This keeps a
                // Disconnected event raised during shutdown from restarting the task.
                if (Status.IsOneOf(ServiceStatus.Started, ServiceStatus.Starting, ServiceStatus.Resuming)
                    && connectorTaskScheduledItem == null)
                {
                    Logger.Debug("Scheduling connection task.");
                    // Initial delay is the caller's (zero on start, 5 s after a disconnect). The
                    // scheduler also receives the 5 s minimum, the multiplier 2 and the 5 minute
                    // maximum, e.g. 5, 10, 20, 40 s and so on, up to 300 s.
                    connectorTaskScheduledItem = taskScheduler.AddTask(
                        new EstablishMessageBusConnectionTask(this),
                        base.DefaultTaskGroupID,
                        delay,
                        ReconnectionMinDelay,
                        ReconnectionDelayMultiplier,
                        ReconnectionMaxDelay);
                }
                else
                {
                    Logger.Debug("Will not schedule connection task. Service status: {0}, scheduledItem: {1}", Status, connectorTaskScheduledItem);
                }
            }
        }

        private class EstablishMessageBusConnectionTask : Sync.Desktop.Core.Common.Tasks.Impl.Task
        {
            private static readonly Logger TaskLogger = LogManager.GetCurrentClassLogger();
            private readonly MessageBusConnectorService messageBusConnectorService;

            public EstablishMessageBusConnectionTask(MessageBusConnectorService messageBusConnectorService)
                : base(TaskLogger)
            {
                Guard.NotNull(messageBusConnectorService, "messageBusConnectorService");
                this.messageBusConnectorService = messageBusConnectorService;
            }

            protected override void DoWork()
            {
                messageBusConnectorService.EstablisMessageBusConnection(CancellationToken);
            }
        }

        private void EstablisMessageBusConnection(CancellationToken cancellationToken)
        {
            lock (syncRoot)
            {
                // Once connected, the recurring item is cancelled and cleared, so a later
                // disconnect can schedule a fresh one.
                if (messageBusClient.State == MessageBusClientState.Connected)
                {
                    #region Message bus is connected

                    Logger.Debug("EstablishMessageBusConnection: Message bus is connected");
                    if (connectorTaskScheduledItem != null)
                    {
                        Logger.Debug("EstablishWebsocketConnection: Removing scheduled connection task");
                        taskScheduler.CancelTask(connectorTaskScheduledItem);
                        connectorTaskScheduledItem = null;
                    }

                    return;

                    #endregion Message bus is connected
                }
            }

            // The client reports it can no longer recreate its websocket, so retrying is
            // abandoned. The item is taken and cleared under the lock, but StopTask is called
            // outside it.
            if (!messageBusClient.CanRecreateWebSocket)
            {
                Logger.Error("Messagebus client cannot recreate websocket anymore. Removing the connection task");
                IScheduleItem scheduledItem;
                lock (syncRoot)
                {
                    scheduledItem = connectorTaskScheduledItem;
                    connectorTaskScheduledItem = null;
                }

                if (scheduledItem != null)
                {
                    taskScheduler.StopTask(scheduledItem);
                }

                return;
            }

            #region Reestablish connection

            Logger.Debug("EstablishMessageBusConnection: Connecting");
            // Faults from ConnectAsync arrive as an AggregateException, so the check looks at
            // InnerException for authentication errors. The continuation handles every fault
            // itself, so a failed connect does not throw out of Wait. The recurring item stays
            // scheduled and runs again later.
            messageBusClient.ConnectAsync().ContinueWith(
                t =>
                {
                    if (t.Exception != null)
                    {
                        if (t.Exception.InnerException is AuthenticationException)
                        {
                            Logger.Warn(t.Exception, "Message bus authentication failed.");
                            this.RaiseEvent(this.InvalidCredentials);
                            return;
                        }

                        Logger.Debug(t.Exception, "Cannot establish message bus connection.");
                        return;
                    }

                    Logger.Debug("EstablishMessageBusConnection: Connected");
                }).Wait(cancellationToken);

            #endregion Reestablish connection
        }
    }
}
