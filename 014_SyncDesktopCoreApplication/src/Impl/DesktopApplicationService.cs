/*
 * Drives the desktop sync client through its lifecycle by extending the sync engine application
 * service with a state machine: it defines which state transitions are allowed, binds entry
 * handlers to states, and places desktop services (wipe, remap, shell, notification, sync folder
 * checks) into the ordered service list. Public setup calls (client category, sync folder path,
 * selective sync settings, skipping setup) and callbacks from the server indexer, remap service
 * and configuration check service share setup flags under one lock and then request transitions. A
 * wipe request, an inconsistent sync folder path or a location change leaves the normal flow by
 * restarting, shutting down or stopping services.
 */
namespace Sync.Desktop.Core.Application.Impl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Common;
    using Common.IO;
    using Common.Services;
    using Common.SyncIssues;
    using Common.Tasks;
    using Common.Time;

    using Configuration;
    using Configuration.Impl.Local;
    using Configuration.Impl.Server;

    using Contacts;
    using Contacts.Repository;

    using Engine;
    using Engine.Impl;
    using Engine.Impl.Spooling;

    using Entities;

    using Diagnostics;
    using Diagnostics.SelfDiagnostic;

    using Indexer.Local;
    using Indexer.Local.Impl.Watchers;
    using Indexer.Server;

    using Items;
    using Items.Personalization;
    using Items.Impl.Services.Repository;
    using Items.SyncIssues;

    using Sync.Common.ServiceClients.Locator;

    using Sync.Common.ServiceClients.Common.Logging;


    using NLog;

    using Notification;

    using Sync.Common.ServiceClients.PodAuth;

    using Policies;
    using Policies.Impl;

    using Shell;

    using StateMachine;

    using Storage;

    using Sync.Common.Contracts;
    using Sync.Common.Entities;
    using Sync.Common.Entities.Contacts;
    using Sync.Common.Entities.Policies;
    using Sync.Common.ServiceClients.Metadata;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Resources;
    using Sync.Desktop.Updater.Common.Entities;
    using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
    using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
    using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;

    using Thrift.Common;
    using Thrift.Common.Notifications;

    using Sync.Common.ServiceClients.Update;

    using Sync.Common.Utils;


    /// <summary>
    /// Most entry handlers do their work and then request the next transition themselves. Some
    /// states have no entry action in SetStateMachineHandlers, and their next transition comes from
    /// a public call or a callback instead.
    /// </summary>
    public class DesktopApplicationService : SyncEngineApplicationService, IDesktopApplicationService
    {
        #region Static Fields

        private static readonly NLog.Logger ClassLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Bounds how long the wipe flow waits for Stop. If Stop has not finished within 30
        /// seconds, no wipe runs in this process; the application is restarted in WipeData mode
        /// instead.
        /// </summary>
        private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(30);

        #endregion

        #region Fields

        private readonly IWipeService wipeService;

        private readonly IWiper wiper;

        private readonly IRemapService remapService;

        private readonly IShellManager shellManager;

        private readonly INotificationManager notificationManager;

        private readonly ISyncFolderConfigurationCheckService syncFolderConfigurationCheckService;

        private readonly IClientDetailsReporter clientDetailsReporter;

        private readonly IApplicationShutdownManager applicationShutdownManager;

        /// <summary>
        /// Set by the first SetSyncFolderPath call and never cleared here. It turns later
        /// SetSyncFolderPath calls into no-ops and decides in OnServerIndexerSucceeded whether
        /// setup must wait for selective sync settings. Read and written only under locker.
        /// </summary>
        private bool syncFolderSelected;

        /// <summary>
        /// Serializes the setup entry points and the indexer and configuration callbacks that touch
        /// syncFolderSelected, SetupActionsCompleted and ClientCategoryWasSetExplicitly. C# lock is
        /// reentrant, so SkipSetupSteps can call SetSyncFolderPath while already holding it.
        /// </summary>
        private readonly object locker = new object();

        /// <summary>
        /// Set on entry to ChangingLocation and never cleared here, after which
        /// CanExecuteTransition reports false for every state. Volatile so threads that check it
        /// without taking the lock see the write.
        /// </summary>
        private volatile bool isRemapRequested;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Passes most dependencies to the base and keeps only the desktop-specific ones. Unlink
        /// and remap requests are subscribed here once. Indexer and configuration-check events are
        /// instead attached and detached by AddServiceEventHanlders and RemoveServiceEventHandlers.
        /// </summary>
        public DesktopApplicationService(
            ITimeService timeService, 
            IFileSystem fileSystem, 
            ITaskScheduler taskScheduler, 
            IConfigurationManager configurationManager, 
            IServiceConfigurationLoader serviceConfigurationLoader, 
            IUserConfigurationLoader userConfigurationLoader, 
            IClientInfoManager clientInfoManager, 
            IAuthenticationManager authenticationManager, 
            IAuthTokenManager authTokenManager, 
            IFileManager fileManager, 
            IFileTransferManager fileTransferManager, 
            ISharingManager sharingManager, 
            Items.IItemManager itemManager, 
            IShellManager shellManager, 
            IShareIconManager shareIconManager, 
            IRpcServer<TcpThriftServerConfiguration> tcpServer, 
            IRpcServer<NamedPipeThriftServerConfiguration> namedPipeServer, 
            IRpcServer<HttpThriftServerConfiguration> httpServer, 
            IWatcherManager watcherManager, 
            ILocalIndexer localIndexer, 
            IServerIndexer serverIndexer, 
            ISpoolManager spoolManager, 
            ISyncEngine syncEngine, 
            IDiagnosticService diagnosticService, 
            IApplicationSettingsManager applicationSettingsManager, 
            IApplicationShutdownManager applicationShutdownManager, 
            IWipeService wipeService, 
            IWiper wiper, 
            IWebCommandManager webCommandManager, 
            IServiceClientConfigurator serviceClientConfigurator, 
            IServiceClientConfigurationManager serviceClientConfigurationManager, 
            ILocatorServiceClientConfigurator locatorServiceClientConfigurator, 
            IPodAuthServiceClientConfigurator podAuthServiceClientConfigurator, 
            IMetadataServiceClient metadataServiceClient, 
            IUnlinkerWithLocalDataRemoval unlinkManager, 
            IRemapService remapService, 
            ISyncFolderManager syncFolderManager, 
            ISpoolFileInfoRepository spoolfileInfoRepository, 
            IItemRepository itemRepository, 
            IPolicyRepository policyRepository, 
            IOrganizationRepository organizationRepository, 
            ILocalConfigurationRepository localConfigurationRepository, 
            IPersonalizationRepositoryService personalizationRepositoryService, 
            ISyncFolderConfigurationCheckService syncFolderConfigurationCheckService, 
            IApplicationStatusLoggingService applicationStatusLoggingService, 
            IClientDetailsProvider clientDetailsProvider, 
            IMessageBusConnectorService messageBusConnectorService, 
            INotificationManager notificationManager, 
            IOrganizationManager organizationManager, 
            IPolicyManager policyManager, 
            IPolicyReporter policyReporter, 
            ITcpThriftServiceNotificationManager tcpThriftServiceNotificationManager, 
            INamedPipeThriftServiceNotificationManager namedPipeThriftServiceNotificationManager, 
            IHttpThriftServiceNotificationManager httpThriftServiceNotificationManager, 
            IMappedFolderLocker mappedFolderLocker, 
            IMappingApplicationDataManager mappingApplicationDataManager, 
            ISyncIssuesTrackingService syncIssuesTrackingService, 
            IItemsSyncIssuesReporter itemsSyncIssuesReporter, 
            IClientDetailsReporter clientDetailsReporter, 
            IWatcherEventAggregator watcherEventAggregator, 
            IClientUpdateInfoReporter clientUpdateInfoReporter, 
            ISelfDiagnosticService selfDiagnosticService)
            : base(
                timeService, 
                fileSystem, 
                taskScheduler, 
                configurationManager, 
                serviceConfigurationLoader, 
                userConfigurationLoader, 
                clientInfoManager, 
                authenticationManager, 
                authTokenManager, 
                fileManager, 
                fileTransferManager, 
                sharingManager, 
                itemManager, 
                shareIconManager, 
                tcpServer, 
                namedPipeServer, 
                httpServer, 
                watcherManager, 
                localIndexer, 
                serverIndexer, 
                spoolManager, 
                syncEngine, 
                diagnosticService, 
                applicationSettingsManager, 
                applicationShutdownManager, 
                webCommandManager, 
                serviceClientConfigurator, 
                serviceClientConfigurationManager, 
                locatorServiceClientConfigurator, 
                podAuthServiceClientConfigurator, 
                metadataServiceClient, 
                unlinkManager, 
                spoolfileInfoRepository, 
                itemRepository, 
                policyRepository, 
                organizationRepository, 
                localConfigurationRepository, 
                personalizationRepositoryService, 
                applicationStatusLoggingService, 
                clientDetailsProvider, 
                messageBusConnectorService, 
                organizationManager, 
                policyManager, 
                policyReporter, 
                tcpThriftServiceNotificationManager, 
                namedPipeThriftServiceNotificationManager, 
                httpThriftServiceNotificationManager, 
                mappedFolderLocker, 
                mappingApplicationDataManager, 
                syncIssuesTrackingService, 
                itemsSyncIssuesReporter, 
                clientDetailsReporter, 
                watcherEventAggregator, 
                clientUpdateInfoReporter, 
                selfDiagnosticService, 
                ClassLogger)
        {
            // A null dependency fails here, before any field is assigned or any event handler is
            // attached.
            Guard.NotNull(shellManager, "shellManager");
            Guard.NotNull(wipeService, "wipeService");
            Guard.NotNull(wiper, "wiper");
            Guard.NotNull(serviceClientConfigurator, "serviceClientConfigurator");
            Guard.NotNull(syncFolderManager, "syncFolderManager");
            Guard.NotNull(notificationManager, "notificationManager");
            Guard.NotNull(syncFolderConfigurationCheckService, "syncFolderConfigurationCheckService");
            Guard.NotNull(clientDetailsReporter, "clientDetailsReporter");
            Guard.NotNull(applicationShutdownManager, "applicationShutdownManager");

            this.wipeService = wipeService;
            this.remapService = remapService;
            this.SyncFolderManager = syncFolderManager;
            this.shellManager = shellManager;
            this.notificationManager = notificationManager;
            this.clientDetailsReporter = clientDetailsReporter;
            this.applicationShutdownManager = applicationShutdownManager;
            this.wiper = wiper;
            this.syncFolderConfigurationCheckService = syncFolderConfigurationCheckService;
            // An unlink stop request goes to the base stop handling.
            this.Unlinker.ApplicationStopRequested += this.OnApplicationStopRequested;

            // A remap stop request moves the state machine to ChangingLocation, while a remap
            // restart request restarts the whole application.
            this.remapService.ApplicationStopRequested += this.RemapManagerApplicationStopRequested;
            this.remapService.ApplicationRestartRequested += this.RemapManagerApplicationRestartRequested;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Hides the base member with the ApplicationSettings type but returns the base instance,
        /// so writes made here, such as SyncFolderPath, go to the same settings object.
        /// </summary>
        public new ApplicationSettings ApplicationSettings
        {
            get
            {
                return base.ApplicationSettings;
            }
        }

        /// <summary>
        /// Read from the current configuration on every call, so it follows any configuration that
        /// has been loaded or dropped since.
        /// </summary>
        public bool IsFirstRun
        {
            get
            {
                return ConfigurationManager.CurrentConfiguration.Client.IsFirstRun;
            }
        }

        public bool HasFileTransferHistory
        {
            get
            {
                return this.SyncEngine.HasFileTransferHistory;
            }
        }

        #endregion

        #region Properties

        protected ISyncFolderManager SyncFolderManager { get; private set; }

        protected IRemapService RemapService
        {
            get
            {
                return this.remapService;
            }
        }

        protected IShellManager ShellManager
        {
            get
            {
                return this.shellManager;
            }
        }

        protected INotificationManager NotificationManager
        {
            get
            {
                return this.notificationManager;
            }
        }

        protected IWipeService WipeService
        {
            get
            {
                return this.wipeService;
            }
        }

        protected IWiper Wiper
        {
            get
            {
                return this.wiper;
            }
        }

        /// <summary>
        /// False while setup is still in progress. It becomes true through FinishLoginSuccessfully
        /// when no setup is running, through OnSelectiveSyncSettingsReceived or SkipSetupSteps, or
        /// through the server indexer when no folder was chosen. While it is false, a server
        /// indexing success does not call TryToEnableSync.
        /// </summary>
        protected bool SetupActionsCompleted { get; set; }

        /// <summary>
        /// Read by OnClientRegistrationFailed to choose between the base failure handling and a
        /// return to ConfiguringSyncFolder.
        /// </summary>
        protected bool ClientCategoryWasSetExplicitly { get; private set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Reports the category before moving to RegisteringClient, so that registration runs with
        /// it. The transition table allows RegisteringClient from Logged, ConfiguringSyncFolder and
        /// RegisteringClientFailed.
        /// </summary>
        public void SetClientCategory(ClientCategory userEnteredCategory, bool wasSetExplicitly)
        {
            lock (this.locker)
            {
                this.clientDetailsReporter.SetClientCategory(userEnteredCategory);
                this.ClientCategoryWasSetExplicitly = wasSetExplicitly;

                this.ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.RegisteringClient);
            }
        }

        /// <summary>
        /// Marks setup finished under the lock before trying to enable sync. Any later server
        /// indexing success then goes straight to TryToEnableSync instead of waiting for selective
        /// sync settings.
        /// </summary>
        public void OnSelectiveSyncSettingsReceived()
        {
            lock (this.locker)
            {
                this.SetupActionsCompleted = true;
                this.TryToEnableSync();
            }
        }

        public void DropLocalConfiguration()
        {
            this.ConfigurationManager.DropLocalConfiguration();
        }

        /// <summary>
        /// Only the first call takes effect: it saves the path to configuration and settings, marks
        /// the folder selected and prepares it. The old syncFolderSelected value is captured inside
        /// the lock, so only one caller runs AfterSyncFolderPathSet. For example, calls with path A
        /// and then path B leave the path at A and request CheckingForReset once.
        /// </summary>
        public void SetSyncFolderPath(string path)
        {
            Guard.NotNullOrEmpty(path, "path");
            bool needsAfterSyncFolderPathSet;
            lock (this.locker)
            {
                needsAfterSyncFolderPathSet = this.syncFolderSelected;
                if (!this.syncFolderSelected)
                {
                    this.ConfigurationManager.SetSyncFolderPath(path);
                    this.Logger.Info("Sync folder is set to {0}", path);
                    this.ApplicationSettings.SyncFolderPath = path;
                    this.syncFolderSelected = true;
                    this.SyncFolderManager.PrepareSyncFolder(path, true);
                }
            }

            // Runs after the lock is released, so the transition it requests is not made while
            // holding locker, unless the caller already holds the lock, as SkipSetupSteps does.
            if (!needsAfterSyncFolderPathSet)
            {
                this.AfterSyncFolderPathSet();
            }
        }

        /// <summary>
        /// Marks setup as finished. If registration has not succeeded yet it retries registration;
        /// otherwise it applies the saved sync folder and tries to enable sync.
        /// </summary>
        public void SkipSetupSteps()
        {
            lock (this.locker)
            {
                this.SetupActionsCompleted = true;

                // Registration is still pending or has failed, so registration is retried with the
                // category already stored rather than one chosen by the user.
                if (this.StateInfo.Substate == ApplicationSubstate.ConfiguringSyncFolder
                    || this.StateInfo.Substate == ApplicationSubstate.RegisteringClientFailed)
                {
                    this.Logger.Info("Registring client with a currently set category");

                    // Cleared so that another registration failure takes the base failure path
                    // instead of returning to ConfiguringSyncFolder.
                    this.ClientCategoryWasSetExplicitly = false;
                    this.ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.RegisteringClient);
                }
                else
                {
                    // Set sync folder path with currently saved settings...
                    this.SetSyncFolderPath(this.ApplicationSettings.SyncFolderPath);

                    // SetSyncFolderPath above does nothing if a folder was already selected. If
                    // none was, it runs AfterSyncFolderPathSet while this lock is still held.
                    this.TryToEnableSync();
                }
            }
        }

        /// <summary>
        /// An iterator: the maxItemCount check, the engine query and each disk check run only when
        /// the result is enumerated, and they run again on every enumeration. existsOnDisk reflects
        /// the file system at the moment each item is produced.
        /// </summary>
        public IEnumerable<FileTransferHistoryItemDetails> GetFileTransferHistoryItemDetails(int maxItemCount)
        {
            Guard.Requires(maxItemCount > 0, "maxItemCount");

            var serviceHistoryItems = this.SyncEngine.GetFileTransferHistoryItems(maxItemCount);
            foreach (var item in serviceHistoryItems)
            {
                var localPath = item.PathMapping.LocalPath;
                var existsOnDisk = this.FileSystem.FileExists((string)localPath);
                yield return new FileTransferHistoryItemDetails(item, localPath, existsOnDisk);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// When setup is in progress, SetupActionsCompleted becomes false, so a later server
        /// indexing success waits for selective sync settings. Otherwise sync can be tried as soon
        /// as indexing succeeds. Registration follows in both cases.
        /// </summary>
        protected override void FinishLoginSuccessfully(bool isSetupInProgress)
        {
            this.SetupActionsCompleted = !isSetupInProgress;

            this.ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.RegisteringClient);
        }

        /// <summary>
        /// Virtual hook run once, by the first SetSyncFolderPath. From RegisteringClientFailed the
        /// table allows only RegisteringClient, ConfiguringSyncFolder or Stopping, so
        /// CheckingForReset is not requested in that substate.
        /// </summary>
        protected virtual void AfterSyncFolderPathSet()
        {
            if (this.StateInfo.Substate != ApplicationSubstate.RegisteringClientFailed)
            {
                this.ExecuteTransition(ApplicationState.Running, ApplicationSubstate.CheckingForReset);
            }
        }

        /// <summary>
        /// Inserts the desktop services at fixed positions in the base list. The remap service has
        /// to be added before the configuration check service, which is placed after the
        /// IRemapService entry. Services placed after the remap service are the ones
        /// OnChangeLocationStateEntered stops.
        /// </summary>
        protected override void AddServices()
        {
            base.AddServices();

            this.AddServiceAfterServiceOfType<IConfigurationManager>(this.wipeService, true);
            this.AddServiceAfterServiceOfType<IOrganizationRepository>(this.remapService, true);
            this.AddServiceAfterServiceOfType<IRemapService>(this.syncFolderConfigurationCheckService, true);

            this.AddServiceAfterServiceOfType<Items.IItemManager>(this.shellManager, true);
            this.AddServiceAfterServiceOfType<IOrganizationManager>(this.notificationManager, true);
        }

        /// <summary>
        /// Combines the base check with the remap flag. Once ChangingLocation has been entered,
        /// every state reports false here.
        /// </summary>
        protected override bool CanExecuteTransition(ApplicationState state)
        {
            return base.CanExecuteTransition(state) && !this.isRemapRequested;
        }

        /// <summary>
        /// Entry action for CheckingForReset. A configured sync folder that no longer exists is
        /// recreated and forces a metadata reset. A folder the process cannot create items in
        /// aborts with InvalidMappingFileSystemPermissionsException. A null path skips both checks.
        /// Example: ResetClient null with the folder present means no reset; a deleted folder means
        /// a reset even when ResetClient is false.
        /// </summary>
        protected override void OnCheckingForResetEntered()
        {
            var hasCreatedSyncFolder = false;
            this.Logger.Info("Sync folder: '{0}'.", this.ConfigurationManager.SyncFolderPath);
            if (this.ConfigurationManager.SyncFolderPath != null
                && !this.FileSystem.FolderExists(this.ConfigurationManager.SyncFolderPath))
            {
                this.SyncFolderManager.PrepareSyncFolder(this.ConfigurationManager.SyncFolderPath, false);
                hasCreatedSyncFolder = true;
                this.Logger.Debug("Created sync folder. Will reset synchronization metadata.");
            }

            if (this.ConfigurationManager.SyncFolderPath != null
                && !this.FileSystem.CanCreateSubfoldersAndFilesInFolder(this.ConfigurationManager.SyncFolderPath))
            {
                throw new InvalidMappingFileSystemPermissionsException(
                    "Access to sync folder is denied.", this.ConfigurationManager.SyncFolderPath);
            }

            // ResetClient is nullable, and null counts as false.
            if ((this.ApplicationSettings.ResetClient ?? false) || hasCreatedSyncFolder)
            {
                this.ResetClient();
            }

            // The diagnostic scan runs after any reset and before the move to Updating.
            this.RunUserScopeDiagnosticScan();

            this.ExecuteTransition(ApplicationState.Running, ApplicationSubstate.Updating);
        }

        /// <summary>
        /// Local indexing completion is ignored while waiting for selective sync settings, so the
        /// base handling does not act until OnSelectiveSyncSettingsReceived finishes setup.
        /// </summary>
        protected override void OnLocalMappedFolderIndexed(object sender, EventArgs eventArgs)
        {
            if (this.StateInfo.Substate != ApplicationSubstate.WaitingForSelectiveSyncSettings)
            {
                base.OnLocalMappedFolderIndexed(sender, eventArgs);
            }
        }

        protected override void OnServerIndexerSucceeded(object sender, EventArgs e)
        {
            if (this.IsStopRequested)
            {
                // During stop only one transition should be handled. This
                // callback resides on other thread and may cause deadlock if
                // it tries to handle failure or success at the same time
                // as main thread, which is waiting of this callback to complete
                // during exiting.
                this.Logger.Debug("Failed to process server indexer completion on exiting to avoid deadlock.");
                return;
            }

            // The lock orders this callback with the setup entry points, so SetupActionsCompleted
            // and syncFolderSelected are read and changed consistently.
            lock (this.locker)
            {
                this.ServerIndexingComplete = true;

                // While setup is unfinished and not already waiting: with a folder chosen, move to
                // WaitingForSelectiveSyncSettings if the current state allows it; without a
                // folder, only mark setup done, and sync is not tried on this call. If already
                // waiting, only the indexing completion is recorded.
                if (!this.SetupActionsCompleted)
                {
                    if (this.StateInfo.Substate != ApplicationSubstate.WaitingForSelectiveSyncSettings)
                    {
                        if (this.syncFolderSelected)
                        {
                            this.ExecuteTransitionIfAllowed(ApplicationState.Running, ApplicationSubstate.WaitingForSelectiveSyncSettings);
                        }
                        else
                        {
                            this.SetupActionsCompleted = true;
                        }
                    }
                }
                else
                {
                    // Setup is already done, so sync is tried on each server indexing success.
                    this.TryToEnableSync();
                }
            }
        }

        /// <summary>
        /// Builds the transition table, starting at Initializing/NotInitialized. Each State call
        /// lists the only targets reachable from that state. Every listed state can go to Stopping,
        /// and Stopping lists no targets. The main path runs through login, registration,
        /// CheckingForReset, Updating and StartingExtendedApi into the sync substates.
        /// ChangingLocation can only stop, Resuming is reachable only from SyncDisabled, and
        /// WaitingForSelectiveSyncSettings only from StartingExtendedApi.
        /// </summary>
        protected override Sync.Desktop.Core.Common.StateMachine.StateMachine<ApplicationStateInfo>.Builder GetStateMachineBuilderWithTransitions()
        {
            return Sync.Desktop.Core.Common.StateMachine.StateMachine<ApplicationStateInfo>.GetBuilder(
                new ApplicationStateInfo(ApplicationState.Initializing, ApplicationSubstate.NotInitialized))

                // Add transitions for states in initializing state...
                .State(ApplicationState.Initializing, ApplicationSubstate.NotInitialized).HasTransitionTo(
                    ApplicationState.Initializing, ApplicationSubstate.Initializing).HasTransitionTo(
                        ApplicationState.Stopping)
                .State(ApplicationState.Initializing, ApplicationSubstate.Initializing).HasTransitionTo(
                    ApplicationState.Initializing, ApplicationSubstate.Initialized).HasTransitionTo(
                        ApplicationState.Stopping)
                .State(ApplicationState.Initializing, ApplicationSubstate.Initialized).HasTransitionTo(
                    ApplicationState.Registering, ApplicationSubstate.LoadingLocalConfiguration).HasTransitionTo(
                        ApplicationState.Stopping)

                // Add transitions for states in registering state...
                .State(ApplicationState.Registering, ApplicationSubstate.LoadingLocalConfiguration).HasTransitionTo(
                    ApplicationState.Registering, ApplicationSubstate.CheckingForWipe).HasTransitionTo(
                        ApplicationState.Stopping)
                .State(ApplicationState.Registering, ApplicationSubstate.CheckingForWipe).HasTransitionTo(
                    ApplicationState.Registering, ApplicationSubstate.WaitingForCredentials).HasTransitionTo(
                        ApplicationState.Registering, ApplicationSubstate.LoggingIn).HasTransitionTo(
                            ApplicationState.Stopping)
                .State(ApplicationState.Registering, ApplicationSubstate.WaitingForCredentials).HasTransitionTo(
                    ApplicationState.Registering, ApplicationSubstate.WaitingForCredentials).HasTransitionTo(
                        ApplicationState.Registering, ApplicationSubstate.LoggingIn).HasTransitionTo(
                            ApplicationState.Stopping)
                .State(ApplicationState.Registering, ApplicationSubstate.LoggingIn).HasTransitionTo(
                    ApplicationState.Registering, ApplicationSubstate.Logged).HasTransitionTo(
                        ApplicationState.Registering, ApplicationSubstate.WaitingForCredentials).HasTransitionTo(
                            ApplicationState.Registering, ApplicationSubstate.CannotVerifyStoredCredentials).HasTransitionTo(
                                ApplicationState.Stopping)
                .State(ApplicationState.Registering, ApplicationSubstate.CannotVerifyStoredCredentials).HasTransitionTo(
                    ApplicationState.Registering, ApplicationSubstate.LoggingIn).HasTransitionTo(
                        ApplicationState.Stopping)
                .State(ApplicationState.Registering, ApplicationSubstate.Logged).HasTransitionTo(
                    ApplicationState.Registering, ApplicationSubstate.ConfiguringSyncFolder).HasTransitionTo(
                        ApplicationState.Registering, ApplicationSubstate.RegisteringClient).HasTransitionTo(
                            ApplicationState.Stopping)
                .State(ApplicationState.Registering, ApplicationSubstate.ConfiguringSyncFolder).HasTransitionTo(
                    ApplicationState.Registering, ApplicationSubstate.RegisteringClient).HasTransitionTo(
                        ApplicationState.Stopping)
                .State(ApplicationState.Registering, ApplicationSubstate.Registered).HasTransitionTo(
                    ApplicationState.Running, ApplicationSubstate.CheckingForReset).HasTransitionTo(
                        ApplicationState.Stopping)
                .State(ApplicationState.Registering, ApplicationSubstate.RegisteringClient).HasTransitionTo(
                    ApplicationState.Registering, ApplicationSubstate.Registered).HasTransitionTo(
                        ApplicationState.Running, ApplicationSubstate.CheckingForReset).HasTransitionTo(
                            ApplicationState.Registering, ApplicationSubstate.RegisteringClientFailed).HasTransitionTo(
                                ApplicationState.Setup, ApplicationSubstate.PreparingUserIndex).HasTransitionTo(
                                    ApplicationState.Active, ApplicationSubstate.RestoringSavedConfiguration).HasTransitionTo(
                                        ApplicationState.Stopping)

                // Add transitions for the states after client registration: setup by the user or the saved configuration...
                .State(ApplicationState.Setup, ApplicationSubstate.PreparingUserIndex).HasTransitionTo(
                    ApplicationState.Setup, ApplicationSubstate.WaitingForSyncFolderSettings).HasTransitionTo(
                        ApplicationState.Running, ApplicationSubstate.CheckingForReset).HasTransitionTo(
                            ApplicationState.Stopping)
                .State(ApplicationState.Setup, ApplicationSubstate.WaitingForSyncFolderSettings).HasTransitionTo(
                    ApplicationState.Running, ApplicationSubstate.CheckingForReset).HasTransitionTo(
                        ApplicationState.Stopping)
                .State(ApplicationState.Active, ApplicationSubstate.RestoringSavedConfiguration).HasTransitionTo(
                    ApplicationState.Running, ApplicationSubstate.CheckingForReset).HasTransitionTo(
                        ApplicationState.Stopping)
                .State(ApplicationState.Registering, ApplicationSubstate.RegisteringClientFailed).HasTransitionTo(
                    ApplicationState.Registering, ApplicationSubstate.RegisteringClient).HasTransitionTo(
                        ApplicationState.Registering, ApplicationSubstate.ConfiguringSyncFolder).HasTransitionTo(
                            ApplicationState.Stopping)

                // Add transitions for states in running state...
                .State(ApplicationState.Running, ApplicationSubstate.WaitingForSelectiveSyncSettings).HasTransitionTo(
                    ApplicationState.Running, ApplicationSubstate.SyncEnabled).HasTransitionTo(
                        ApplicationState.Stopping)
                .State(ApplicationState.Running, ApplicationSubstate.Resuming).HasTransitionTo(
                    ApplicationState.Running, ApplicationSubstate.SyncEnabled).HasTransitionTo(
                        ApplicationState.Running, ApplicationSubstate.Offline).HasTransitionTo(
                            ApplicationState.Stopping)
                .State(ApplicationState.Running, ApplicationSubstate.CheckingForReset).HasTransitionTo(
                    ApplicationState.Running, ApplicationSubstate.Updating).HasTransitionTo(
                        ApplicationState.Stopping)
                .State(ApplicationState.Running, ApplicationSubstate.Updating).HasTransitionTo(
                    ApplicationState.Running, ApplicationSubstate.StartingExtendedApi).HasTransitionTo(
                        ApplicationState.Stopping)
                .State(ApplicationState.Running, ApplicationSubstate.StartingExtendedApi).HasTransitionTo(
                    ApplicationState.Running, ApplicationSubstate.WaitingForSelectiveSyncSettings).HasTransitionTo(
                        ApplicationState.Running, ApplicationSubstate.SyncEnabled).HasTransitionTo(
                            ApplicationState.Running, ApplicationSubstate.SyncDisabled).HasTransitionTo(
                                ApplicationState.Running, ApplicationSubstate.Offline).HasTransitionTo(
                                    ApplicationState.Running, ApplicationSubstate.ChangingLocation).HasTransitionTo(
                                        ApplicationState.Stopping)
                .State(ApplicationState.Running, ApplicationSubstate.SyncEnabled).HasTransitionTo(
                    ApplicationState.Running, ApplicationSubstate.SyncDisabled).HasTransitionTo(
                        ApplicationState.Running, ApplicationSubstate.Offline).HasTransitionTo(
                            ApplicationState.Running, ApplicationSubstate.ChangingLocation).HasTransitionTo(
                                ApplicationState.Stopping)
                .State(ApplicationState.Running, ApplicationSubstate.SyncDisabled).HasTransitionTo(
                    ApplicationState.Running, ApplicationSubstate.Resuming).HasTransitionTo(
                        ApplicationState.Running, ApplicationSubstate.ChangingLocation).HasTransitionTo(
                            ApplicationState.Stopping)
                .State(ApplicationState.Running, ApplicationSubstate.ChangingLocation).HasTransitionTo(
                    ApplicationState.Stopping)
                .State(ApplicationState.Running, ApplicationSubstate.Offline).HasTransitionTo(
                    ApplicationState.Running, ApplicationSubstate.SyncEnabled).HasTransitionTo(
                        ApplicationState.Running, ApplicationSubstate.SyncDisabled).HasTransitionTo(
                            ApplicationState.Running, ApplicationSubstate.ChangingLocation).HasTransitionTo(
                                ApplicationState.Stopping)

                // Add transitions for states in stopping state...
                .State(ApplicationState.Stopping);
        }

        /// <summary>
        /// Binds entry actions to states. NotInitialized, Initialized, ConfiguringSyncFolder,
        /// Registered, WaitingForSyncFolderSettings and WaitingForSelectiveSyncSettings get no
        /// action here. Leaving them depends on calls such as SetSyncFolderPath, SetClientCategory,
        /// SkipSetupSteps or OnSelectiveSyncSettingsReceived.
        /// </summary>
        protected override void SetStateMachineHandlers(Sync.Desktop.Core.Common.StateMachine.StateMachine<ApplicationStateInfo>.Builder stateMachineBuilder)
        {
            stateMachineBuilder
                .SetActionOnStateEntry(ApplicationState.Initializing, ApplicationSubstate.Initializing, this.OnInitializingStateEntered)
                .SetActionOnStateEntry(
                ApplicationState.Registering, ApplicationSubstate.LoadingLocalConfiguration, this.OnLoadingLocalConfigurationStateEntered)
                .SetActionOnStateEntry(ApplicationState.Registering, ApplicationSubstate.CheckingForWipe, this.OnCheckForWipeStateEntered)
                .SetActionOnStateEntry(ApplicationState.Registering, ApplicationSubstate.LoggingIn, this.OnLoggingInStateEntered)
                .SetActionOnStateEntry(
                ApplicationState.Registering, ApplicationSubstate.WaitingForCredentials, this.OnWaitingForCredentialsStateEntered)
                .SetActionOnStateEntry(
                ApplicationState.Registering, 
                ApplicationSubstate.CannotVerifyStoredCredentials, 
                this.OnCannotVerifyStoredCredentialsStateEntered)
                .SetActionOnStateEntry(ApplicationState.Registering, ApplicationSubstate.RegisteringClient, this.OnRegisteringClientEntered)
                .SetActionOnStateEntry(
                ApplicationState.Registering, ApplicationSubstate.RegisteringClientFailed, this.OnClientRegistrationFailed)
                .SetActionOnStateEntry(ApplicationState.Registering, ApplicationSubstate.Logged, this.OnLoggedInStateEntered)
                .SetActionOnStateEntry(ApplicationState.Setup, ApplicationSubstate.PreparingUserIndex, this.OnPreparingUserIndexStateEntered)
                .SetActionOnStateEntry(ApplicationState.Active, ApplicationSubstate.RestoringSavedConfiguration, this.OnRestoringSavedConfigurationStateEntered)
                .SetActionOnStateEntry(ApplicationState.Running, ApplicationSubstate.Resuming, this.OnResumingStateEntering)
                .SetActionOnStateEntry(ApplicationState.Running, ApplicationSubstate.CheckingForReset, this.OnCheckingForResetEntered)
                .SetActionOnStateEntry(ApplicationState.Running, ApplicationSubstate.Updating, this.OnUpdatingStateEntered)
                .SetActionOnStateEntry(ApplicationState.Running, ApplicationSubstate.StartingExtendedApi, this.OnStartingExtendedApiStateEntered)
                .SetActionOnStateEntry(ApplicationState.Running, ApplicationSubstate.SyncEnabled, this.OnSyncEnabledStateEntered)
                .SetActionOnStateEntry(ApplicationState.Running, ApplicationSubstate.SyncDisabled, this.OnSyncDisabledStateEntered)
                .SetActionOnStateEntry(ApplicationState.Running, ApplicationSubstate.ChangingLocation, this.OnChangeLocationStateEntered)
                .SetActionOnStateEntry(ApplicationState.Running, ApplicationSubstate.Offline, this.OnOfflineStateEntered)
                .SetActionOnStateEntry(ApplicationState.Stopping, this.OnStoppingStateEntered);
        }

        /// <summary>
        /// Attached after the base handlers. RemoveServiceEventHandlers detaches the same three
        /// handlers, and the two lists must stay in step or a handler stays attached.
        /// </summary>
        protected override void AddServiceEventHanlders()
        {
            base.AddServiceEventHanlders();

            this.ServerIndexer.ClientWipeRequested += this.OnClientWipeRequested;
            this.syncFolderConfigurationCheckService.InconsistensyFound += this.OnClientResetRequested;
            this.syncFolderConfigurationCheckService.SyncFolderPathInconsistent += this.OnSyncFolderPathInconsistent;
        }

        protected override void RemoveServiceEventHandlers()
        {
            base.RemoveServiceEventHandlers();

            this.ServerIndexer.ClientWipeRequested -= this.OnClientWipeRequested;
            this.syncFolderConfigurationCheckService.InconsistensyFound -= this.OnClientResetRequested;
            this.syncFolderConfigurationCheckService.SyncFolderPathInconsistent -= this.OnSyncFolderPathInconsistent;
        }

        /// <summary>
        /// Entry action for RegisteringClientFailed. When the category was chosen explicitly and
        /// the user type is not AnnouncedToExistingOrganization, the flow returns to
        /// ConfiguringSyncFolder, which the table allows from this state. Any other failure gets
        /// the base handling.
        /// </summary>
        protected override void OnClientRegistrationFailed()
        {
            if (!this.ClientCategoryWasSetExplicitly || this.ConfigurationManager.CurrentUserType == ContactType.AnnouncedToExistingOrganization)
            {
                base.OnClientRegistrationFailed();
            }
            else
            {
                this.ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.ConfiguringSyncFolder);
            }
        }

        /// <summary>
        /// The wipe exception is caught before the general catch, so a wipe request during login
        /// restarts in WipeData mode instead of being treated as a login failure.
        /// </summary>
        protected override void OnLoggingInStateEntered()
        {
            try
            {
                this.UnsafeLoggingInStateEntered();
            }
            catch (WipeRequestedException)
            {
                this.Logger.Info("Received wipe request while logging in.");
                this.OnClientWipeRequested(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                this.ProcessLoginException(e);
            }
        }

        /// <summary>
        /// After the base loading, the wipe check always runs next, before any login attempt.
        /// </summary>
        protected override void OnLoadingLocalConfigurationStateEntered()
        {
            base.OnLoadingLocalConfigurationStateEntered();

            this.ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.CheckingForWipe);
        }

        /// <summary>
        /// Gives registration errors the same wipe handling as login errors; every other exception
        /// keeps the base handling.
        /// </summary>
        protected override void ProcessClientRegistrationException(Exception e)
        {
            if (e is Sync.Common.ServiceClients.Common.Exceptions.WipeRequestedException)
            {
                this.Logger.Info("Received wipe request while logging in.");
                this.OnClientWipeRequested(this, EventArgs.Empty);
            }
            else
            {
                base.ProcessClientRegistrationException(e);
            }
        }

        /// <summary>
        /// Every remap restart request restarts the application through the shutdown manager.
        /// </summary>
        protected virtual void RemapManagerApplicationRestartRequested(object sender, EventArgs e)
        {
            this.applicationShutdownManager.Restart();
        }

        protected virtual void OnCheckForWipeStateEntered()
        {
            // A null WipeData counts as false. In that case the handler returns without making any
            // transition here.
            if (this.ApplicationSettings.WipeData ?? false)
            {
                // The wiper needs the user configuration, so a wipe without a user is an error
                // rather than a silent skip.
                if (this.ConfigurationManager.CurrentConfiguration.User == null)
                {
                    this.Logger.Error("Unexpected wipe attempt. User not found.");
                    throw new InvalidOperationException("Unexpected wipe attempt. User not found.");
                }

                // Policy services are enabled first so the sharing policy can be read at this
                // point in startup.
                this.EnsureServiceEnabled<IPolicyRepository>();
                this.EnsureServiceEnabled<IPolicyManager>();

                var effectivePolicy = this.PolicyManager.GetPolicy(PolicyType.Sharing);
                var clientConfiguration = this.ConfigurationManager.CurrentConfiguration.Client;
                var userConfiguration = this.ConfigurationManager.CurrentConfiguration.User;

                // Paths, client id and user configuration are captured on the calling thread,
                // while the wipe itself runs only after Stop has completed on another thread.
                var syncFolderPath = clientConfiguration.SyncFolderPath;
                var dataFolderPath = clientConfiguration.DataFolderPath;
                var clientID = clientConfiguration.ClientID.ToString();
                var clientUpdatesDataStorage = this.ApplicationSettings.ClientUpdateInfosStoragePath;

                // Stop runs on its own thread and is awaited from a second thread, so this handler
                // does not block. If Stop exceeds StopTimeout, the application restarts in
                // WipeData mode and nothing is wiped here. Otherwise the data is wiped and the
                // application shuts down.
                Task.Factory.StartOnAnotherThread(
                    () =>
                        {
                            if (!Task.Factory.StartOnAnotherThread(this.Stop).Wait(StopTimeout))
                            {
                                this.Logger.Warn("Failed to stop application in {0} seconds", StopTimeout.TotalSeconds);

                                this.applicationShutdownManager.Restart(ApplicationRestartMode.WipeData);

                                return;
                            }

                            this.wiper.WipeData(
                                syncFolderPath, dataFolderPath, clientUpdatesDataStorage, clientID, effectivePolicy, userConfiguration);

                            this.Logger.Debug("Data wipe completed. Application will be shut down.");
                            this.applicationShutdownManager.Shutdown();
                        });
                // Ends the entry handler at once, so registration goes no further while the wipe
                // proceeds in the background.
                throw new StopException("Wipe performed.");
            }
        }

        /// <summary>
        /// Entry action for StartingExtendedApi. Unlike most handlers here, this method requests no
        /// transition itself.
        /// </summary>
        private void OnStartingExtendedApiStateEntered()
        {
            this.EnsureExtendedApiStarted();
        }

        /// <summary>
        /// PreparingUserIndex does no work here and passes straight to
        /// WaitingForSyncFolderSettings.
        /// </summary>
        private void OnPreparingUserIndexStateEntered()
        {
            this.ExecuteTransition(ApplicationState.Setup, ApplicationSubstate.WaitingForSyncFolderSettings);
        }

        /// <summary>
        /// A restored configuration goes straight to CheckingForReset, the same step a first sync
        /// folder selection leads to.
        /// </summary>
        private void OnRestoringSavedConfigurationStateEntered()
        {
            this.ExecuteTransition(ApplicationState.Running, ApplicationSubstate.CheckingForReset);
        }

        /// <summary>
        /// The transition table allows this only from StartingExtendedApi, SyncEnabled,
        /// SyncDisabled and Offline.
        /// </summary>
        private void RemapManagerApplicationStopRequested(object sender, EventArgs e)
        {
            this.ExecuteTransition(ApplicationState.Running, ApplicationSubstate.ChangingLocation);
        }

        /// <summary>
        /// Blocks all further transitions, then stops services from the end of the list back toward
        /// the remap service. The remap service and every service before it keep running. Example:
        /// for the list A, Remap, B, C, C and then B are stopped if CanStop is true. With no
        /// IRemapService in the list, every stoppable service is stopped. Stop errors are logged,
        /// not thrown.
        /// </summary>
        private void OnChangeLocationStateEntered()
        {
            this.isRemapRequested = true;

            this.Services
                .Select(item => item.Service)
                .Reverse()
                .TakeWhile(x => !(x is IRemapService))
                .Where(service => service.CanStop)
                .ForEach(service => service.Stop(ErrorMode.Log));
        }

        /// <summary>
        /// Stores the sync folder path reported for the server root item, requests a restart, and
        /// throws StopException to end the current handling. The lock is released as the exception
        /// leaves the lock block.
        /// </summary>
        private void OnSyncFolderPathInconsistent(object sender, SyncFolderPathInconsistencyEventArgs e)
        {
            lock (this.locker)
            {
                this.ConfigurationManager.SetSyncFolderPath(e.RootItemSyncFolder);
                this.Logger.Info("SyncFolder path was reset to {0}", e.RootItemSyncFolder);
                this.applicationShutdownManager.Restart();

                throw new StopException("StopException for inconsistent SyncFolder");
            }
        }

        /// <summary>
        /// The wipe is handed to a restart in WipeData mode. The lock keeps this from overlapping
        /// the setup calls and the indexer callbacks.
        /// </summary>
        private void OnClientWipeRequested(object sender, EventArgs e)
        {
            lock (this.locker)
            {
                this.applicationShutdownManager.Restart(ApplicationRestartMode.WipeData);
            }
        }

        #endregion
    }
}
