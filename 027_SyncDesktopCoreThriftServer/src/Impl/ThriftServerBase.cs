namespace Sync.Desktop.Core.Thrift.Server.Impl {
    #region using

    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;
    using Application;
    using Common;
    using Common.Gen;
    using Common.Notifications;
    using Core.Common.Services;
    using Core.Common.Services.Impl;
    using NLog;
    using Sync.Common.Contracts;
    using Sync.Common.Utils.Extensions;
    using global::Thrift.Protocol;
    using global::Thrift.Transport;

    #endregion

    /// <summary>
    /// An abstract base for Thrift servers. Launches a thread that accepts connections and handles each of them on its own task.
    /// </summary>
    public abstract class ThriftServerBase<TConfiguration, TNotificationManager> : Service, IRpcServer<TConfiguration>
        where TConfiguration : ThriftServerConfiguration
        where TNotificationManager : class, IThriftServiceNotificationManager {
        #region Fields

        bool isSyncServiceHandlerRegistered;

        #endregion

        #region Construction

        protected ThriftServerBase(ISyncServiceHandler syncServiceHandler,
            IManagementServiceHandler managementServiceHandler,
            ITestingServiceHandler testingServiceHandler,
            TNotificationManager notificationManager,
            TConfiguration configuration,
            Logger logger) {
            Guard.NotNull(syncServiceHandler, "syncServiceHandler");
            Guard.NotNull(managementServiceHandler, "managementServiceHandler");
            Guard.NotNull(testingServiceHandler, "testingServiceHandler");
            Guard.NotNull(notificationManager, "notificationManager");
            Guard.NotNull(configuration, "configuration");
            Guard.NotNull(logger, "logger");

            SyncServiceHandler = syncServiceHandler;
            ManagementServiceHandler = managementServiceHandler;
            TestingServiceHandler = testingServiceHandler;
            NotificationManager = notificationManager;
            Configuration = configuration;
            Logger = logger;

            CancellationTokenSource = new CancellationTokenSource();
        }

        #endregion

        #region Properties

        protected ISyncServiceHandler SyncServiceHandler { get; private set; }
        protected IManagementServiceHandler ManagementServiceHandler { get; private set; }
        protected ITestingServiceHandler TestingServiceHandler { get; private set; }

        protected TNotificationManager NotificationManager { get; private set; }
        protected NLog.Logger Logger { get; private set; }
        protected TConfiguration Configuration { get; private set; }

        protected TMultiplexedProcessor MultiplexedProcessor { get; private set; }

        protected CancellationTokenSource CancellationTokenSource { get; private set; }
        protected Task AcceptConnectionsTask { get; private set; }

        #endregion

        /// <summary>
        /// Starts accepting connections for the Extended API.
        /// </summary>
        /// <remarks>In Windows, ElreTo API and the extended API run in separate processes, but listen on the same endpoint. The former process needs to explicitly begin listening for connections
        /// on the extended API. While the initial implementation of Thrift's named pipes allowed multiple servers to listen on the same Named pipe, the fixed implementation only allows one server to
        /// listen on it. Therefore, ElreTo API's endpoint must start serving on the third port for the extended API to be available on a well-known port.</remarks>
        public void StartExtendedApi() {
            lock (Lock) {
                if (isSyncServiceHandlerRegistered) {
                    return;
                }

                MultiplexedProcessor.RegisterProcessor(ThriftServiceType.Sync.ToString(), new SyncService.Processor(SyncServiceHandler));
                isSyncServiceHandlerRegistered = true;
                OnServiceStarted(ThriftServiceType.Sync);
            }
        }

        #region ServiceBase Members

        protected override void DoStart() {
            // NOTE: The base does some initialization and then calls the derived.
            MultiplexedProcessor = new TMultiplexedProcessor();
            isSyncServiceHandlerRegistered = false;
            MultiplexedProcessor.RegisterProcessor(ThriftServiceType.Management.ToString(), new ManagementService.Processor(ManagementServiceHandler));
            // The testing service is optional.
            if (Configuration.EnableTestingService) {
                MultiplexedProcessor.RegisterProcessor(ThriftServiceType.Testing.ToString(), new TestingService.Processor(TestingServiceHandler));
            }

            StartAcceptingConnections();

            OnServiceStarted(ThriftServiceType.Management);
        }

        protected override void DoStop() {
            try {
                NotificationManager.NotifyServiceStopped(ThriftServiceType.Management);
                NotificationManager.NotifyServiceStopped(ThriftServiceType.Sync);
            } catch (Exception e) {
                Logger.Error(e, "Error while notifying other processes that services stopped.");
            }
            StopAcceptingConnections();
        }

        #endregion

        #region Methods

        protected virtual void StartAcceptingConnections() {
            // NOTE: The following task mustn't be attached to the parent in order to succeed waiting. Since accepting blocks, the task should be always given enough time
            // to cancel. If it were attached, there were cases when the parent task would wait infinitely for "this" task, but it would be blocked in its result.
            // NOTE: The task must not be configured to attach to the parent in order to be able to catch all of the exceptions it throws.
            if (CancellationTokenSource.IsCancellationRequested) {
                CancellationTokenSource = new CancellationTokenSource();
            }
            AcceptConnectionsTask = Task.Factory.StartOnAnotherThread(AcceptConnections, CancellationTokenSource.Token);
        }

        abstract protected ThriftServerBase<TConfiguration, TNotificationManager>.Connection DoAcceptConnection();

        protected virtual void StopAcceptingConnections() {
            CancellationTokenSource.Cancel();
            try {
                if (!AcceptConnectionsTask.Wait(TimeSpan.FromSeconds(10))) {
                    Logger.Error("AcceptConnections task or one of its child tasks failed to complete in 10 seconds. Continuing to wait...");
                }
                AcceptConnectionsTask.Wait();
            } catch (AggregateException e) {
                e.Flatten().Handle(ex => ex is TaskCanceledException);
            }
        }

        readonly ConcurrentDictionary<Guid, Connection> connections = new ConcurrentDictionary<Guid, Connection>();

        virtual protected TProtocol GetProtocol(TTransport transport) {
            // Default protocol.
            return new TBinaryProtocol(transport);
        }

        protected virtual void OnServiceStarted(ThriftServiceType serviceType) {
            if (Status != ServiceStatus.Starting) {
                // In case the service is starting for the first time, i.e. it isn't a service restart, it makes no sense to notify the other processes because they haven't connected to this service yet.
                Logger.Debug("Notifying other processes that {0} started.", serviceType);
                NotificationManager.NotifyServiceStarted(serviceType);
            }
        }

        void AcceptConnections() {
            try {
                while (!CancellationTokenSource.IsCancellationRequested) {
                    var connection = AcceptConnection();
                    Logger.Trace("Accepted connection '{0}'.", connection.ID);
                    if (CancellationTokenSource.IsCancellationRequested) {
                        TryCloseConnection(connection);
                        break;
                    }

                    connections[connection.ID] = connection;

                    // Start handling the request on a new thread, which also provides a cancellation mechanism.
                    Task.Factory.StartNew(
                        () => HandleConnection(connection), CancellationTokenSource.Token, TaskCreationOptions.AttachedToParent, TaskScheduler.Current);
                }
            } catch (Exception ex) {
                if (!CancellationTokenSource.IsCancellationRequested && !ex.IsCausedByCancellation()) {
                    Logger.Error(ex, "Error accepting connection.");
                }
            } finally {
                // Using try-finally just in case a connection leaks from the while loop.
                foreach (var connection in connections.Values) {
                    TryCloseConnection(connection);
                }
                connections.Clear();
            }
        }

        Connection AcceptConnection() {
            var cancellation = CancellationTokenSource.Token;
            while (true) {
                cancellation.ThrowIfCancellationRequested();
                try {
                    return DoAcceptConnection();
                } catch (Exception e) {
                    cancellation.ThrowIfCancellationRequested();
                    Logger.Warn(e, "Error accepting connection.");
                    // Wait a bit to wait for circumstances to change and try again - the scenario is that accepting doesn't work because the server is launched too early.
                    cancellation.WaitHandle.WaitOne(TimeSpan.FromSeconds(5));
                }
            }
        }

        void HandleConnection(Connection connection) {
            Logger.Trace("Handling connection '{0}'.", connection.ID);
            try {
                var inputProtocol = GetProtocol(connection.Transport);
                var outputProtocol = GetProtocol(connection.Transport);
                while (MultiplexedProcessor.Process(inputProtocol, outputProtocol)) {
                    if (!Configuration.KeepConnectionAlive) {
                        break;
                    }
                }
                // This will happen when there is nothing else to read or write. The connection will then be closed.
            } catch (Exception e) {
                // It's normal that the connection is lost - the client disconnects.
                var level = e is TTransportException || e.IsCausedByCancellation() ? LogLevel.Trace : LogLevel.Error;
                Logger.Log(level, e, "Error handling connection '{0}'.", connection.ID);
            } finally {
                Connection removedConnection;
                if (connections.TryRemove(connection.ID, out removedConnection)) {
                    TryCloseConnection(removedConnection);
                }
            }
        }

        void TryCloseConnection(Connection connection) {
            Logger.Trace("Closing connection '{0}'.", connection.ID);
            try {
                connection.Close();
            } catch (Exception e) {
                Logger.Warn(e, "Error closing connection '{0}'.", connection.ID);
            }
        }

        protected class Connection {
            #region Construction

            public Connection(TTransport transport) {
                ID = Guid.NewGuid();
                Transport = transport;
            }

            #endregion

            #region Properties

            public Guid ID { get; private set; }
            public TTransport Transport { get; private set; }

            #endregion

            #region Methods

            public void Close() {
                Transport.Close();
            }

            #endregion
        }

        #endregion
    }
}
