/*
 * Runs a TCP listener as a Service: DoStart binds and listens on the configured endpoint, then
 * schedules an accept loop on the task scheduler. Each accepted socket gets its own handler task
 * in a task group private to this server, and the socket is closed when that task completes.
 * DoStop undoes this in order: it cancels the accept loop, closes the listening socket, then
 * cancels handlers, closes their sockets and stops them. Either the four-argument constructor or
 * Initialize must run before Start, or DoStart throws.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Tasks.Impl;

namespace Sync.Desktop.Core.Common.Net
{
    /// <summary>
    /// Represents a basic TCP server.
    /// </summary>
    public class TcpServer : Service
    {
        /// <summary>
        /// The nested task classes also write their accept and handling messages through this
        /// logger, while passing their own TaskLogger to the Task base.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs both the accept loop and every per-connection handler task.
        /// </summary>
        private readonly ITaskScheduler taskScheduler;

        // Holder for the scheduled item which accepts connections
        private IScheduleItem acceptConnectionsScheduleItem;

        // Handles a connected socket (connected to an initiator)
        private ITcpConnectionHandler connectionHandler;

        // Indicates whether the server has been initialized.
        private bool isInitialized;

        // Server local endpoint
        private volatile IPEndPoint localEndPoint;

        /// <summary>
        /// Exists only between DoStart and DoStop; DoStop sets it back to null.
        /// </summary>
        private Socket serverSocket;

        // Timeout to use for server connections
        private TimeSpan timeout;

        // Task group id for handle connection tasks
        private readonly Guid handleConnectionTaskGroupID = Guid.NewGuid();

        /// <summary>
        /// Initializes new TcpServer instance.
        /// </summary>
        /// <param name="taskScheduler">Task scheduler to use.</param>
        public TcpServer(ITaskScheduler taskScheduler)
        {
            Guard.NotNull(taskScheduler, "taskScheduler");

            this.taskScheduler = taskScheduler;
        }

        /// <summary>
        /// Initializes a new instance of TcpServer class.
        /// </summary>
        /// <param name="taskScheduler">Task scheduler to use.</param>
        /// <param name="localEndPoint">The local server endpoint.</param>
        /// <param name="connectionHandler">An instance of ITcpConnectionHandler for handling connections.</param>
        /// <param name="timeout">The timeout to use for server connections.</param>
        public TcpServer(ITaskScheduler taskScheduler, IPEndPoint localEndPoint, ITcpConnectionHandler connectionHandler, TimeSpan timeout)
            : this(taskScheduler)
        {
            Guard.NotNull(localEndPoint, "localEndPoint");
            Guard.NotNull(connectionHandler, "connectionHandler");
            // Zero is allowed; it becomes a 0 ms socket timeout, which .NET sockets treat as no
            // timeout.
            Guard.Requires(timeout >= TimeSpan.Zero, "timeout", "timeout >= TimeSpan.Zero");

            // The instance is not yet shared here, so this skips the lock and already-initialized
            // check that Initialize performs.
            InternalInitialize(localEndPoint, connectionHandler, timeout);
        }

        /// <summary>
        /// Gets the local endpoint.
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            // Before Start this is the configured endpoint; after Start it is the one the bound
            // socket reports.
            get { return localEndPoint; }
        }

        /// <summary>
        /// When implemented in a derived class actually resumes the service.
        /// </summary>
        protected override void DoResume()
        {
        }

        /// <summary>
        /// When implemented in a derived class actually starts the service.
        /// </summary>
        protected override void DoStart()
        {
            if (!isInitialized)
            {
                throw new InvalidOperationException("Server is not initialized.");
            }

            // NoDelay turns off Nagle batching so small writes are sent at once.
            serverSocket = new Socket(
                localEndPoint.AddressFamily,
                SocketType.Stream,
                ProtocolType.Tcp)
            {
                NoDelay = true
            };

            serverSocket.Bind(localEndPoint);
            try
            {
                // Allows a backlog of 10000 pending connections; if Listen fails, the bound socket
                // is closed before the exception propagates.
                serverSocket.Listen(10000);
            }
            catch (SocketException)
            {
                serverSocket.Close();
                throw;
            }

            // Replaces the configured endpoint with the real one, so a configured port of 0 is
            // reported as the port the OS actually assigned.
            localEndPoint = (IPEndPoint)serverSocket.LocalEndPoint;
            // The accept loop goes in the default group and handlers go in their own group, so
            // DoStop can treat them separately.
            acceptConnectionsScheduleItem = taskScheduler.AddTask(new AcceptConnectionsTask(serverSocket, connectionHandler, timeout, taskScheduler, handleConnectionTaskGroupID), DefaultTaskGroupID);
        }

        /// <summary>
        /// When implemented in a derived class actually stops the service.
        /// </summary>
        protected override void DoStop()
        {
            // Cancels before closing the socket because the accept loop rethrows Accept failures
            // unless cancellation has already been requested.
            taskScheduler.CancelTask(acceptConnectionsScheduleItem);

            try
            {
                // Closing the listening socket makes a blocked Accept call fail, which ends the
                // loop.
                serverSocket.Close();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error while closing server socket.");
            }

            serverSocket = null;
            taskScheduler.StopTask(acceptConnectionsScheduleItem);
            // The cast below is valid because only HandleConnectionTask items are added to this
            // group.
            taskScheduler.CancelTasksByGroup(handleConnectionTaskGroupID);
            taskScheduler.GetScheduleItemsByGroup(handleConnectionTaskGroupID)
                .Select(item => (HandleConnectionTask)item.Task)
                .ForEach(task => task.CloseClientSocket());
            taskScheduler.StopTasksByGroup(handleConnectionTaskGroupID);
        }

        /// <summary>
        /// When implemented in a derived class actually suspends the service.
        /// </summary>
        protected override void DoSuspend()
        {
        }

        /// <summary>
        /// Initializes the server.
        /// </summary>
        /// <param name="localEndPoint">The local server endpoint.</param>
        /// <param name="connectionHandler">An instance of ITcpConnectionHandler for handling connections.</param>
        /// <param name="timeout">The timeout to use.</param>
        protected void Initialize(IPEndPoint localEndPoint, ITcpConnectionHandler connectionHandler, TimeSpan timeout)
        {
            Guard.NotNull(localEndPoint, "localEndPoint");
            Guard.NotNull(connectionHandler, "connectionHandler");
            Guard.Requires(timeout >= TimeSpan.Zero, "timeout", "timeout >= TimeSpan.Zero");

            // Lock comes from the Service base and serializes initialization against other service
            // state changes.
            lock (Lock)
            {
                // Initialization is one-time; a second call throws instead of replacing the
                // endpoint or handler.
                if (isInitialized)
                {
                    throw new InvalidOperationException("Server is already initialized.");
                }

                InternalInitialize(localEndPoint, connectionHandler, timeout);
            }
        }

        private void InternalInitialize(IPEndPoint localEndPoint, ITcpConnectionHandler connectionHandler, TimeSpan timeout)
        {
            this.localEndPoint = localEndPoint;
            this.connectionHandler = connectionHandler;
            this.timeout = timeout;
            isInitialized = true;
        }

        /// <summary>
        /// A long-running loop that blocks on Accept, configures each client socket and hands it to
        /// a new handler task.
        /// </summary>
        private class AcceptConnectionsTask : Tasks.Impl.Task
        {
            private static readonly Logger TaskLogger = LogManager.GetCurrentClassLogger();

            private readonly Guid handleConnectionTaskGroupID;

            private readonly ITcpConnectionHandler handler;

            private readonly Socket serverSocket;

            private readonly ITaskScheduler taskScheduler;

            private readonly TimeSpan timeout;

            public AcceptConnectionsTask(Socket serverSocket, ITcpConnectionHandler handler, TimeSpan timeout, ITaskScheduler taskScheduler, Guid handleConnectionTaskGroupID)
                : base(TaskLogger)
            {
                this.serverSocket = serverSocket;
                this.handler = handler;
                this.timeout = timeout;
                this.taskScheduler = taskScheduler;
                this.handleConnectionTaskGroupID = handleConnectionTaskGroupID;
            }

            protected override void DoWork()
            {
                // Numbering restarts at 1 for every Start, because each start creates a new
                // instance of this task.
                long connectionID = 0;
                while (!IsCancellationRequested)
                {
                    Socket clientSocket = null;
                    try
                    {
                        clientSocket = serverSocket.Accept();
                        // Example: a 30-second timeout gives 30000 ms for both receive and send.
                        clientSocket.ReceiveTimeout = (int)timeout.TotalMilliseconds;
                        clientSocket.SendTimeout = (int)timeout.TotalMilliseconds;
                        clientSocket.NoDelay = true;
                        connectionID++;
                        Logger.Debug("Accepted connection {0} ", connectionID);

                        // Starts immediately with zero delay; the completion callback closes the
                        // client socket whether the handler returned or threw.
                        taskScheduler.AddTask(
                            new HandleConnectionTask(clientSocket, handler, connectionID),
                            handleConnectionTaskGroupID,
                            TimeSpan.Zero,
                            null,
                            OnScheduleItemCompleted);
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug(ex, "Exception during request handling.");
                        // A socket that was accepted but not yet scheduled is closed here, so it
                        // does not leak.
                        if (clientSocket != null)
                        {
                            try
                            {
                                clientSocket.Close();
                            }
                            catch (Exception closeException)
                            {
                                Logger.Warn(closeException, "Error while closing client socket.");
                            }
                        }

                        // During shutdown the failure from the closed listener is expected and
                        // ends the loop quietly; otherwise it fails the task.
                        if (!IsCancellationRequested)
                        {
                            throw;
                        }
                    }
                }
            }

            /// <summary>
            /// Static, because the socket to close is found through the completed schedule item's
            /// task.
            /// </summary>
            private static void OnScheduleItemCompleted(object sender, ScheduleItemCompletedEventArgs e)
            {
                ((HandleConnectionTask)e.ScheduleItem.Task).CloseClientSocket();
            }
        }

        /// <summary>
        /// Wraps one accepted socket; the connection handler does all protocol work on it.
        /// </summary>
        private class HandleConnectionTask : Sync.Desktop.Core.Common.Tasks.Impl.Task
        {
            private static readonly Logger TaskLogger = LogManager.GetCurrentClassLogger();

            private readonly Socket clientSocket;

            private readonly ITcpConnectionHandler handler;

            private readonly long connectionID;

            private readonly object lockObject = new object();

            /// <summary>
            /// Guarded by lockObject so that only the first close request proceeds.
            /// </summary>
            private bool isCloseRequested;

            public HandleConnectionTask(Socket clientSocket, ITcpConnectionHandler handler, long connectionID)
                : base(TaskLogger)
            {
                this.clientSocket = clientSocket;
                this.handler = handler;
                this.connectionID = connectionID;
            }

            /// <summary>
            /// Can be called from both the completion callback and DoStop; the flag makes every
            /// call after the first return without closing again.
            /// </summary>
            public void CloseClientSocket()
            {
                lock (lockObject)
                {
                    if (isCloseRequested)
                    {
                        return;
                    }

                    isCloseRequested = true;
                }

                // Close runs outside the lock so a slow close does not block other callers.
                try
                {
                    clientSocket.Close();
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "Error while closing client socket.");
                }
            }

            protected override void DoWork()
            {
                Logger.Debug("Handling connection {0} ", connectionID);
                // The handler must not be relied on to close the socket; closing happens through
                // CloseClientSocket after completion.
                handler.HandleConnection(clientSocket);
                Logger.Debug("Connection {0} handling complete ", connectionID);
            }
        }
    }
}
