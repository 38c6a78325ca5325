/*
 * Runs server-side indexing as a service that repeats once a second. DoStart builds the event
 * sources chosen by Initialize, then an ordered array of five indexing subtasks, then a scheduled
 * task that calls Index, and finally subscribes to internal storage events. Index runs the
 * subtasks in order unless the service status or the suspension flag blocks it. It turns each
 * outcome into one of the Succeeded, Failed, InvalidCredentials, ClientResetRequested or
 * ClientWipeRequested events. Internal storage events bypass the subtasks and go straight to a
 * processor with optional revision update, while external events reach a processor with required
 * revision update through the last subtask. Initialize has to run before start, and DoStop undoes
 * DoStart's subscription, task and event sources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NLog;
using Sync.Desktop.Core.Common.Services;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Contacts;
using Sync.Desktop.Core.Diagnostics;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Indexer.Server.Impl.EventSources;
using Sync.Desktop.Core.Indexer.Server.Impl.SubTasks;
using Sync.Desktop.Core.Policies;
using Sync.Desktop.Core.Storage;
using Sync.Desktop.Core.Common.Utils;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using Sync.Server.WebServices.StorageService.Client.MessageBus;
using Sync.Common.ServiceClients.Metadata;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using Sync.Common.Utils.Extensions;
using Sync.Common.Contracts;


namespace Sync.Desktop.Core.Indexer.Server.Impl
{
    public class ServerIndexer : Service, IServerIndexer, IDiagnosticStateProvider
    {
        /// <summary>
        /// Period of IndexServerItemsTask; DoStart schedules it with zero initial delay, so Index
        /// first runs right after start and then every second.
        /// </summary>
        private static readonly TimeSpan IndexServerItemsTaskPeriod = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Delay handed to indexingSuspendedFlag, which Index sets after a credential failure,
        /// client reset or wipe request; ShouldIndex is false while the flag reports set.
        /// </summary>
        private static readonly TimeSpan IndexingRetryDelay = TimeSpan.FromSeconds(30);

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ITaskScheduler taskScheduler;
        private readonly IInternalStorageEventSource internalStorageEventSource;
        private readonly IConfigurationManager configurationManager;
        private readonly IMessageBusClient messageBusClient;
        /// <summary>
        /// One instance shared by both storage event processors and every subtask, so they see the
        /// same services and the same list of folders to reindex.
        /// </summary>
        private readonly ServerIndexingContext context;
        private readonly AutoResetFlag indexingSuspendedFlag;
        /// <summary>
        /// Handles events from internalStorageEventSource with RevisionUpdateOption.Optional,
        /// whereas the processor DoStart builds for external events uses Required.
        /// </summary>
        private readonly IStorageEventProcessor internalStorageEventProcessor;
        private readonly IOrganizationManager organizationManager;
        private readonly IPolicyManager policyManager;

        /// <summary>
        /// Server paths of file spaces whose internal storage events are dropped; DoStart adds the
        /// current user's attachments folder path, and the HashSet ignores a repeated add.
        /// </summary>
        private readonly HashSet<ServerPath> ignoredInternalStorageEventFileSpaces = new HashSet<ServerPath>();

        /// <summary>
        /// subTasks and eventSources stay null until DoStart builds them, so Index,
        /// CreateStateReport and DoStop depend on the service having started.
        /// </summary>
        private IServerIndexingSubTask[] subTasks;
        private List<IEventSource> eventSources;
        /// <summary>
        /// Both sources default to enabled; only Initialize, called while the status is still
        /// Created, can change these three fields.
        /// </summary>
        private bool enablePollingEventSource = true;
        private bool enableMessageBusEventSource = true;
        /// <summary>
        /// Null means no polling period is given to PollingEventSource; Initialize rejects zero or
        /// negative values.
        /// </summary>
        private TimeSpan? eventPollingPeriod;

        /// <summary>
        /// Every dependency must be non-null; itemManager, timeService, the two service clients and
        /// clientCommandProcessor are kept only inside the shared context.
        /// </summary>
        public ServerIndexer(ITaskScheduler taskScheduler, IItemManager itemManager, ITimeService timeService,
            IMetadataServiceClient metadataServiceClient, IStorageServiceClient storageServiceClient,
            IInternalStorageEventSource internalStorageEventSource, IConfigurationManager configurationManager,
            IClientCommandProcessor clientCommandProcessor, IMessageBusClient messageBusClient,
            IOrganizationManager organizationManager, IPolicyManager policyManager)
        {
            Guard.NotNull(taskScheduler, "taskScheduler");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(metadataServiceClient, "metadataServiceClient");
            Guard.NotNull(storageServiceClient, "storageServiceClient");
            Guard.NotNull(internalStorageEventSource, "internalStorageEventSource");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(clientCommandProcessor, "clientCommandProcessor");
            Guard.NotNull(messageBusClient, "messageBusClient");
            Guard.NotNull(organizationManager, "organizationManager");
            Guard.NotNull(policyManager, "policyManager");

            this.taskScheduler = taskScheduler;
            this.internalStorageEventSource = internalStorageEventSource;
            this.configurationManager = configurationManager;
            this.messageBusClient = messageBusClient;
            this.organizationManager = organizationManager;
            this.policyManager = policyManager;

            context = new ServerIndexingContext(itemManager, metadataServiceClient, storageServiceClient, timeService, configurationManager, clientCommandProcessor);
            internalStorageEventProcessor = new StorageEventProcessor(context, RevisionUpdateOption.Optional);
            indexingSuspendedFlag = new AutoResetFlag(timeService, IndexingRetryDelay);
        }

        public event EventHandler Succeeded;
        public event EventHandler Failed;
        public event EventHandler InvalidCredentials;
        public event EventHandler ClientResetRequested;
        public event EventHandler ClientWipeRequested;

        /// <summary>
        /// Status Created or any status other than Ready, Busy or Disabled skips indexing; Disabled
        /// still indexes, and a set suspension flag blocks all three.
        /// </summary>
        private bool ShouldIndex
        {
            get { return Status.IsOneOf(ServiceStatus.Ready, ServiceStatus.Busy, ServiceStatus.Disabled) && !indexingSuspendedFlag.IsSet(); }
        }

        /// <summary>
        /// Requires at least one event source and a positive period if one is given: (false, false,
        /// null) or (true, false, TimeSpan.Zero) fail the guards.
        /// </summary>
        public void Initialize(bool enablePollingEventSource, bool enableMessageBusEventSource, TimeSpan? eventPollingPeriod)
        {
            Guard.Assert(enablePollingEventSource || enableMessageBusEventSource, "enablePollingEventSource || enableMessageBusEventSource");
            Guard.Assert(!eventPollingPeriod.HasValue || eventPollingPeriod.Value > TimeSpan.Zero, "!eventPollingPeriod.HasValue || eventPollingPeriod.Value > TimeSpan.Zero");

            if (Status != ServiceStatus.Created)
            {
                throw new InvalidOperationException("Cannot change configuration after service was started");
            }

            this.enablePollingEventSource = enablePollingEventSource;
            this.enableMessageBusEventSource = enableMessageBusEventSource;
            this.eventPollingPeriod = eventPollingPeriod;
        }

        public void Index(CancellationToken cancellationToken)
        {
            if (!ShouldIndex)
            {
                return;
            }

            try
            {
                // ret is the AND of every subtask run, so results true, false, true give false: no
                // Succeeded is raised, and no Failed either, since Failed comes only from an
                // exception.
                bool ret = true;
                foreach (var subTask in subTasks)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    bool subTaskRet = subTask.Run(cancellationToken);
                    ret &= subTaskRet;
                    // Organization is the first subtask, so its failure skips all four others; a
                    // current-user file space failure skips the linked-folder and external-event
                    // subtasks.
                    if ((subTask is IndexCurrentUserFileSpaceSubTask && !subTaskRet) ||
                        (subTask is IndexOrganizationSubTask && !subTaskRet))
                    {
                        // Current user indexing failed, don't have to continue.
                        break;
                    }
                }

                if (ret)
                {
                    Succeeded.RaiseEvent(this);
                }
            }
            catch (AuthenticationException ex)
            {
                Logger.Warn(ex, "User credentials are no longer accepted by server.");
                // Credential failure suspends indexing and then rethrows, unlike every other catch
                // here, so the exception also reaches IndexServerItemsTask.DoWork.
                indexingSuspendedFlag.Set();
                InvalidCredentials.RaiseEvent(this);
                throw;
            }
            catch (ClientResetException ex)
            {
                Logger.Debug(ex, "Client reset is requested. Indexing will be stopped.");
                ClientResetRequested.RaiseEvent(this);
                indexingSuspendedFlag.Set();
            }
            catch (WipeRequestedException ex)
            {
                Logger.Debug(ex, "Wipe is requested. Indexing will be stopped.");
                ClientWipeRequested.RaiseEvent(this);
                indexingSuspendedFlag.Set();
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation raises no event, neither Succeeded nor Failed.
                Logger.Debug(ex, "Indexing canceled.");
            }
            catch (Exception ex)
            {
                // Connection-category errors log a short Info line and other errors log the
                // exception at Error, each at most once a minute; both still raise Failed on every
                // run.
                if (ex.GetCategory() == ExceptionCategory.Connection)
                {
                    Logger.LogOnceEvery(TimeSpan.FromMinutes(1), LogLevel.Info, "Cannot establish connection with server.");
                }
                else
                {
                    Logger.LogExceptionOnceEvery(TimeSpan.FromMinutes(1), LogLevel.Error, ex, "Indexing error occurred.");
                }
                Failed.RaiseEvent(this);
            }
        }

        public void CreateStateReport(TextWriter textWriter)
        {
            // Only event sources that implement IDiagnosticStateProvider are reported; with none,
            // nothing is written.
            foreach (IDiagnosticStateProvider eventSource in eventSources.OfType<IDiagnosticStateProvider>())
            {
                textWriter.WriteLine("Event Source {0} state:", eventSource);
                eventSource.CreateStateReport(textWriter);
            }
        }

        protected override void DoStart()
        {
            // External events need a required revision update, in contrast to the Optional
            // internal processor built in the constructor.
            var externalStorageEventProcessor = new StorageEventProcessor(context, RevisionUpdateOption.Required);

            Logger.Debug("Starting server indexer. EnablePollingEventSource: {0}. EnableMessageBusEventSource: {1}",
                         enablePollingEventSource, enableMessageBusEventSource);

            eventSources = new List<IEventSource>();

            if (enableMessageBusEventSource)
            {
                // The message bus source is bound to the current user's file space server path;
                // being added first, it precedes the polling source in eventSources.
                var fileSpacePath = context.ItemManager.GetCurrentUserFileSpace().PathMapping.ServerPath;
                eventSources.Add(new MessageBusEventSource(messageBusClient, fileSpacePath));
            }
            if (enablePollingEventSource)
            {
                eventSources.Add(new PollingEventSource(context.StorageServiceClient, context.TimeService, eventPollingPeriod));
            }

            // Index runs these in this order and stops early on the first two kinds of failure, so
            // reordering changes which subtasks a failure skips.
            subTasks = new IServerIndexingSubTask[]
                           {
                               new IndexOrganizationSubTask(organizationManager, context),
                               new IndexPolicySubTask(policyManager, context),
                               new IndexCurrentUserFileSpaceSubTask(context),
                               new IndexLinkedFolderSubTask(context),
                               new ProcessExternalStorageEventsSubTask(context, externalStorageEventProcessor, eventSources.ToArray(), organizationManager, policyManager)
                           };

            // Scheduled under DefaultTaskGroupID so DoStop can stop it by group.
            taskScheduler.AddTask(new IndexServerItemsTask(this), DefaultTaskGroupID, TimeSpan.Zero, IndexServerItemsTaskPeriod);

            //ignore attachment path
            ServerPath ignoredStorageEventPath = ServerPath.CreateAttachmentsFolderPath(configurationManager.CurrentConfiguration.User.UserID);
            ignoredInternalStorageEventFileSpaces.Add(ignoredStorageEventPath);

            //subscribe for internal storage event
            internalStorageEventSource.InternalStorageEvent += OnInternalStorageEvent;
        }

        protected override void DoStop()
        {
            // Unsubscribing first keeps internal events from being processed while the task group
            // and event sources shut down; the sources are disposed last, after the subtask that
            // reads them has stopped.
            internalStorageEventSource.InternalStorageEvent -= OnInternalStorageEvent;
            taskScheduler.StopTasksByGroup(DefaultTaskGroupID);

            foreach (IEventSource eventSource in eventSources)
            {
                eventSource.Dispose();
            }
        }

        /// <summary>
        /// No exception escapes to the event raiser: RevisionException is logged at Debug at most
        /// every five seconds, and any other failure at Debug each time.
        /// </summary>
        private void OnInternalStorageEvent(object sender, InternalStorageEventArgs e)
        {
            try
            {
                if (!ignoredInternalStorageEventFileSpaces.Contains(e.FileSpacePath))
                {
                    internalStorageEventProcessor.ProcessEvent(e.StorageEvent, e.FileSpacePath);
                }
            }
            catch (RevisionException)
            {
                Logger.LogOnceEvery(TimeSpan.FromSeconds(5), LogLevel.Debug, "Caught RevisionException while processing internal event for '{0}'.", e.StorageEvent.Path);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Failed to process internal storage event.");
            }
        }

        #region Nested Types

        /// <summary>
        /// Adapter that lets the scheduler run Index, passing the task's own CancellationToken.
        /// </summary>
        private class IndexServerItemsTask : Core.Common.Tasks.Impl.Task
        {
            private static readonly Logger TaskLogger = LogManager.GetCurrentClassLogger();
            private readonly ServerIndexer serverIndexer;

            public IndexServerItemsTask(ServerIndexer serverIndexer)
                : base(TaskLogger)
            {
                this.serverIndexer = serverIndexer;
            }

            protected override void DoWork()
            {
                serverIndexer.Index(CancellationToken);
            }
        }

        #endregion
    }
}
