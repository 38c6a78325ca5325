using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Policies;
using Sync.Common.Entities.Policies.Rules;
using Sync.Common.ServiceClients.Common.Exceptions;
using Sync.Common.ServiceClients.Locator;
using Sync.Common.ServiceClients.Metadata;
using Sync.Common.ServiceClients.PodAuth;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Application.SelfDiagnostic;
using Sync.Desktop.Core.Application.Shell;
using Sync.Desktop.Core.Application.StateMachine;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Services;
using Sync.Desktop.Core.Common.StateMachine;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Configuration.Impl.Local;
using Sync.Desktop.Core.Configuration.Impl.Server;
using Sync.Desktop.Core.Contacts;
using Sync.Desktop.Core.Contacts.Repository;
using Sync.Desktop.Core.Diagnostics;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;
using Sync.Desktop.Core.Engine;
using Sync.Desktop.Core.Engine.Impl.Spooling;
using Sync.Desktop.Core.Indexer.Local;
using Sync.Desktop.Core.Indexer.Local.Impl.Watchers;
using Sync.Desktop.Core.Indexer.Server;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Impl.Services.Repository;
using Sync.Desktop.Core.Items.Personalization;
using Sync.Desktop.Core.Items.SyncIssues;
using Sync.Desktop.Core.Notification;
using Sync.Desktop.Core.Policies;
using Sync.Desktop.Core.Policies.Impl;
using Sync.Desktop.Core.Storage;
using Sync.Desktop.Core.Thrift.Common;
using Sync.Desktop.Core.Thrift.Common.Notifications;
using Sync.Desktop.Resources;
using Sync.Desktop.Updater.Common.Entities;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;

namespace Sync.Desktop.Core.Application.Impl
{
    public abstract class SyncEngineApplicationService : ISyncEngineApplicationService
    {
        #region Constants

        private static readonly Version MetadataApiVersion = new Version(4, 0);
        private static readonly Version UpdateServiceApiVersion = new Version(1, 0);
        private static readonly TimeSpan DefaultRequestTimeout = TimeSpan.FromMinutes(5);
        private static readonly TimeSpan InitialReloginInterval = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan MaximumReloginInterval = TimeSpan.FromMinutes(15);
        private static readonly TimeSpan InitialClientReregistrationInterval = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan MaximumClientReregistrationInterval = TimeSpan.FromMinutes(15);
        private static readonly Version CurrentVersion = GetCurrentVersion();

        #endregion

        #region Fields

        private readonly ITimeService timeService;
        private readonly IFileSystem fileSystem;
        private readonly IConfigurationManager configurationManager;
        private readonly IServiceConfigurationLoader serviceConfigurationLoader;
        private readonly IUserConfigurationLoader userConfigurationLoader;
        private readonly IClientInfoManager clientInfoManager;
        private readonly IAuthenticationManager authenticationManager;
        private readonly IAuthTokenManager authTokenManager;
        private readonly IItemManager itemManager;
        private readonly ILocalIndexer localIndexer;
        private readonly IServerIndexer serverIndexer;
        private readonly ISyncEngine syncEngine;
        private readonly IDiagnosticService diagnosticService;
        private readonly IApplicationSettingsManager applicationSettingsManager;
        private readonly IApplicationShutdownManager applicationShutdownManager;
        private readonly IWebCommandManager webCommandManager;
        private readonly IUnlinker unlinker;
        private readonly ILocalConfigurationRepository localConfigurationRepository;
        private readonly IPersonalizationRepositoryService personalizationRepositoryService;
        private readonly IServiceClientConfigurator serviceClientConfigurator;
        private readonly IServiceClientConfigurationManager serviceClientConfigurationManager;
        private readonly ILocatorServiceClientConfigurator locatorServiceClientConfigurator;
        private readonly IPodAuthServiceClientConfigurator podAuthServiceClientConfigurator;
        private readonly IMetadataServiceClient metadataServiceClient;
        private readonly IApplicationStatusLoggingService applicationStatusLoggingService;
        private readonly IClientDetailsProvider clientDetailsProvider;
        private readonly IMessageBusConnectorService messageBusConnectorService;
        private readonly ITaskScheduler taskScheduler;
        private readonly IRpcServer<TcpThriftServerConfiguration> tcpServer;
        private readonly IRpcServer<NamedPipeThriftServerConfiguration> namedPipeServer;
        private readonly IRpcServer<HttpThriftServerConfiguration> httpServer;
        private readonly IItemRepository itemRepository;
        private readonly IPolicyRepository policyRepository;
        private readonly IOrganizationRepository organizationRepository;
        private readonly IFileManager fileManager;
        private readonly IFileTransferManager fileTransferManager;
        private readonly ISharingManager sharingManager;
        private readonly IWatcherManager watcherManager;
        private readonly ISpoolFileInfoRepository spoolfileInfoRepository;
        private readonly ISpoolManager spoolManager;
        private readonly IOrganizationManager organizationManager;
        private readonly IPolicyManager policyManager;
        private readonly IShareIconManager shareIconManager;
        private readonly IMappedFolderLocker mappedFolderLocker;
        private readonly IMappingApplicationDataManager mappingApplicationDataManager;
        private readonly IPolicyReporter policyReporter;
        private readonly ISyncIssuesTrackingService syncIssuesTrackingService;
        private readonly IItemsSyncIssuesReporter itemsSyncIssuesReporter;
        private readonly IClientDetailsReporter clientDetailsReporter;
        private readonly IWatcherEventAggregator watcherEventAggregator;
        private readonly IClientUpdateInfoReporter clientUpdateInfoReporter;
        private readonly ISelfDiagnosticService selfDiagnosticService;

        private readonly Guid taskGroupID = Guid.NewGuid();
        private readonly StateMachine<ApplicationStateInfo> stateMachine;
        private readonly object locker = new object();
        private readonly List<ServiceDetails> services = new List<ServiceDetails>();
        private readonly List<IThriftServiceNotificationManager> thriftServiceNotificationManagers = new List<IThriftServiceNotificationManager>();

        private volatile ApplicationSettings applicationSettings;
        private volatile bool isStopRequested;

        private Credentials credentials;
        private UnifiedLoginExternalUrls unifiedLoginExternalUrls;
        private PodConfigurationKey podConfigurationKey;
        private bool isLoggedIn;
        private bool haveUnverifiedCredentials;
        private Client clientInfo;

        private int reloginAttemptCounter;
        private TimeSpan reloginInterval = InitialReloginInterval;

        private int clientReregistrationAttemptCounter;
        private TimeSpan clientReregistrationInterval = InitialClientReregistrationInterval;

        #endregion

        #region Constructors

        protected SyncEngineApplicationService(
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
            IItemManager itemManager,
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
            IWebCommandManager webCommandManager,
            IServiceClientConfigurator serviceClientConfigurator,
            IServiceClientConfigurationManager serviceClientConfigurationManager,
            ILocatorServiceClientConfigurator locatorServiceClientConfigurator,
            IPodAuthServiceClientConfigurator podAuthServiceClientConfigurator,
            IMetadataServiceClient metadataServiceClient,
            IUnlinker unlinker,
            ISpoolFileInfoRepository spoolfileInfoRepository,
            IItemRepository itemRepository,
            IPolicyRepository policyRepository,
            IOrganizationRepository organizationRepository,
            ILocalConfigurationRepository localConfigurationRepository,
            IPersonalizationRepositoryService personalizationRepositoryService,
            IApplicationStatusLoggingService applicationStatusLoggingService,
            IClientDetailsProvider clientDetailsProvider,
            IMessageBusConnectorService messageBusConnectorService,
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
            ISelfDiagnosticService selfDiagnosticService,
            Logger logger)
        {
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(taskScheduler, "taskScheduler");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(serviceConfigurationLoader, "serviceConfigurationLoader");
            Guard.NotNull(userConfigurationLoader, "userConfigurationLoader");
            Guard.NotNull(clientInfoManager, "clientInfoManager");
            Guard.NotNull(authenticationManager, "authenticationManager");
            Guard.NotNull(authTokenManager, "authTokenManager");
            Guard.NotNull(fileManager, "fileManager");
            Guard.NotNull(fileTransferManager, "fileTransferManager");
            Guard.NotNull(sharingManager, "sharingManager");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(shareIconManager, "shareIconManager");
            Guard.NotNull(tcpServer, "tcpServer");
            Guard.NotNull(namedPipeServer, "namedPipeServer");
            Guard.NotNull(httpServer, "httpServer");
            Guard.NotNull(watcherManager, "watcherManager");
            Guard.NotNull(localIndexer, "localIndexer");
            Guard.NotNull(serverIndexer, "serverIndexer");
            Guard.NotNull(spoolManager, "spoolManager");
            Guard.NotNull(syncEngine, "syncEngine");
            Guard.NotNull(diagnosticService, "diagnosticService");
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");
            Guard.NotNull(applicationShutdownManager, "applicationShutdownManager");
            Guard.NotNull(webCommandManager, "webCommandManager");
            Guard.NotNull(serviceClientConfigurator, "serviceClientConfigurator");
            Guard.NotNull(serviceClientConfigurationManager, "serviceClientConfigurationManager");
            Guard.NotNull(metadataServiceClient, "metadataServiceClient");
            Guard.NotNull(unlinker, "unlinker");
            Guard.NotNull(spoolfileInfoRepository, "spoolfileInfoRepository");
            Guard.NotNull(itemRepository, "itemRepository");
            Guard.NotNull(policyRepository, "policyRepository");
            Guard.NotNull(organizationRepository, "organizationRepository");
            Guard.NotNull(localConfigurationRepository, "localConfigurationRepository");
            Guard.NotNull(personalizationRepositoryService, "personalizationRepositoryService");
            Guard.NotNull(applicationStatusLoggingService, "applicationStatusLoggingService");
            Guard.NotNull(clientDetailsProvider, "clientDetailsProvider");
            Guard.NotNull(messageBusConnectorService, "messageBusConnectorService");
            Guard.NotNull(organizationManager, "organizationManager");
            Guard.NotNull(tcpThriftServiceNotificationManager, "tcpThriftServiceNotificationManager");
            Guard.NotNull(namedPipeThriftServiceNotificationManager, "namedPipeThriftServiceNotificationManager");
            Guard.NotNull(mappedFolderLocker, "mappedFolderLocker");
            Guard.NotNull(mappingApplicationDataManager, "mappingApplicationDataManager");
            Guard.NotNull(policyManager, "policyManager");
            Guard.NotNull(policyReporter, "policyReporter");
            Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");
            Guard.NotNull(itemsSyncIssuesReporter, "itemsSyncIssuesReporter");
            Guard.NotNull(clientDetailsReporter, "clientDetailsReporter");
            Guard.NotNull(watcherEventAggregator, "watcherEventAggregator");
            Guard.NotNull(clientUpdateInfoReporter, "clientUpdateInfoReporter");
            Guard.NotNull(selfDiagnosticService, "selfDiagnosticService");

            Logger = logger;
            this.serviceClientConfigurationManager = serviceClientConfigurationManager;
            this.locatorServiceClientConfigurator = locatorServiceClientConfigurator;
            this.podAuthServiceClientConfigurator = podAuthServiceClientConfigurator;
            this.policyReporter = policyReporter;
            this.policyRepository = policyRepository;
            this.timeService = timeService;
            this.fileSystem = fileSystem;
            this.configurationManager = configurationManager;
            this.serviceConfigurationLoader = serviceConfigurationLoader;
            this.userConfigurationLoader = userConfigurationLoader;
            this.clientInfoManager = clientInfoManager;
            this.authenticationManager = authenticationManager;
            this.authTokenManager = authTokenManager;
            this.itemManager = itemManager;
            this.localIndexer = localIndexer;
            this.serverIndexer = serverIndexer;
            this.syncEngine = syncEngine;
            this.diagnosticService = diagnosticService;
            this.applicationSettingsManager = applicationSettingsManager;
            this.applicationShutdownManager = applicationShutdownManager;
            this.webCommandManager = webCommandManager;
            this.serviceClientConfigurator = serviceClientConfigurator;
            this.metadataServiceClient = metadataServiceClient;
            this.unlinker = unlinker;
            this.localConfigurationRepository = localConfigurationRepository;
            this.personalizationRepositoryService = personalizationRepositoryService;
            this.applicationStatusLoggingService = applicationStatusLoggingService;
            this.clientDetailsProvider = clientDetailsProvider;
            this.messageBusConnectorService = messageBusConnectorService;
            this.taskScheduler = taskScheduler;
            this.tcpServer = tcpServer;
            this.itemRepository = itemRepository;
            this.namedPipeServer = namedPipeServer;
            this.httpServer = httpServer;
            this.organizationRepository = organizationRepository;
            this.fileManager = fileManager;
            this.fileTransferManager = fileTransferManager;
            this.sharingManager = sharingManager;
            this.watcherManager = watcherManager;
            this.spoolfileInfoRepository = spoolfileInfoRepository;
            this.spoolManager = spoolManager;
            this.organizationManager = organizationManager;
            this.policyManager = policyManager;
            this.shareIconManager = shareIconManager;
            this.mappedFolderLocker = mappedFolderLocker;
            this.mappingApplicationDataManager = mappingApplicationDataManager;
            this.syncIssuesTrackingService = syncIssuesTrackingService;
            this.itemsSyncIssuesReporter = itemsSyncIssuesReporter;
            this.clientDetailsReporter = clientDetailsReporter;
            this.watcherEventAggregator = watcherEventAggregator;
            this.clientUpdateInfoReporter = clientUpdateInfoReporter;
            this.selfDiagnosticService = selfDiagnosticService;

            thriftServiceNotificationManagers.Add(tcpThriftServiceNotificationManager);
            thriftServiceNotificationManagers.Add(namedPipeThriftServiceNotificationManager);
            thriftServiceNotificationManagers.Add(httpThriftServiceNotificationManager);

            unlinker.ApplicationStopRequested += OnApplicationStopRequested;

            StateMachine<ApplicationStateInfo>.Builder builder = GetStateMachineBuilderWithTransitions();

            SetStateMachineHandlers(builder);

            stateMachine = builder.Build();
            stateMachine.StateChanged += OnStateChanged;
        }
        #endregion

        #region Events

        public event EventHandler<StateChangedEventArgs<ApplicationStateInfo>> StateChanged;
        public virtual event EventHandler<LoginFailedEventArgs> LoginFailed;
        public event EventHandler<SelfDiagnosticCompletedEventArgs> SelfDiagnosticCompleted;
        public event EventHandler<ClientRegistrationFailedEventArgs> ClientRegistrationFailed;       

        #endregion

        #region Properties

        public ApplicationStateInfo StateInfo
        {
            get { return stateMachine.CurrentState; }
        }

        public bool IsSyncing
        {
            get { return itemManager.IsSyncNeeded || localIndexer.IsIndexingInProgress; }
        }

        public Version Version
        {
            get { return CurrentVersion; }
        }

        public string VersionWithBuildConfiguration
        {
            get { return string.Format("{0} {1}", Version.ToString(3), GetBuildConfigurationName()); }
        }

        protected Logger Logger { get; private set; }

        protected List<ServiceDetails> Services
        {
            get { return services; }
        }

        protected ApplicationSettings ApplicationSettings
        {
            get { return applicationSettings; }
        }

        protected bool ServerIndexingComplete { get; set; }

        protected bool IsStopRequested
        {
            get { return isStopRequested; }
            set { isStopRequested = value; }
        }

        protected IFileSystem FileSystem
        {
            get { return fileSystem; }
        }

        protected IPolicyManager PolicyManager
        {
            get { return policyManager; }
        }

        protected IConfigurationManager ConfigurationManager
        {
            get { return configurationManager; }
        }

        protected IServerIndexer ServerIndexer
        {
            get { return serverIndexer; }
        }

        protected ISyncEngine SyncEngine
        {
            get { return syncEngine; }
        }
        protected IClientDetailsReporter ClientDetailsReporter
        {
            get { return clientDetailsReporter; }
        }

        protected IMetadataServiceClient MetadataServiceClient
        {
            get { return metadataServiceClient; }
        }

        protected Client ClientInfo
        {
            get { return clientInfo; }
        }

        protected IUnlinker Unlinker
        {
            get { return unlinker; }
        }

        #endregion

        #region ISyncEngineApplicationService Members

        public void Relogin()
        {
            lock (locker)
            {
                if (StateInfo.State == ApplicationState.Registering && StateInfo.Substate == ApplicationSubstate.CannotVerifyStoredCredentials)
                {
                    InternalLogin(false);
                }
            }
        }

        public void EnableSync()
        {
            lock (locker)
            {
                ExecuteTransitionIfAllowed(ApplicationState.Running, ApplicationSubstate.Resuming);
            }
        }

        public void DisableSync()
        {
            lock (locker)
            {
                ExecuteTransitionIfAllowed(ApplicationState.Running, ApplicationSubstate.SyncDisabled);
            }
        }

        public void Start()
        {
            lock (locker)
            {
                ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.LoadingLocalConfiguration);

                if (credentials != null)
                {
                    InternalLogin(false);
                }
                else
                {
                    ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.WaitingForCredentials);
                }
            }
        }

        public void Stop()
        {
            isStopRequested = true;

            lock (locker)
            {
                if (StateInfo.State != ApplicationState.Stopping)
                {
                    ExecuteTransition(ApplicationState.Stopping);
                }
            }
        }

        public void Login(PodConfigurationKey podConfigurationKey, Credentials credentials, bool isSetupInProgress, UnifiedLoginExternalUrls unifiedLoginExternalUrls)
        {
            lock (locker)
            {
                this.podConfigurationKey = podConfigurationKey;
                this.ConfigurationManager.ResetServiceConfiguration();
                this.credentials = credentials;
                this.unifiedLoginExternalUrls = unifiedLoginExternalUrls;

                InternalLogin(isSetupInProgress);
            }
        }

        public SyncProgress GetSyncProgress()
        {
            return syncEngine.GetSyncProgress();
        }
        
        public Uri GetBrowseSyncFolderUrl()
        {
            return webCommandManager.GetItemCommandUrl(ItemCommand.BrowseFolder, ServerPath.CreateSyncFolderPath(this.ConfigurationManager.CurrentConfiguration.User.UserID));
        }

        public Uri GetShowFeedbackFormUrl()
        {
            return webCommandManager.GetShowFeedbackFormCommandUrl(applicationSettings.FeedbackSource);
        }

        public Uri GetWebCommandUrl(WebCommand command)
        {
            return webCommandManager.GetWebCommandUrl(command);
        }

        public SchedulePolicyRuleSet GetSchedulePolicyRuleSet(PolicyType policyType)
        {
            return policyManager.GetPolicy(policyType).GetScheduleRuleSetCopy();
        }

        public void Initialize()
        {
            AddServices();

            lock (locker)
            {
                ExecuteTransition(ApplicationState.Initializing, ApplicationSubstate.Initializing);
                ExecuteTransition(ApplicationState.Initializing, ApplicationSubstate.Initialized);
            }
        }

        #endregion

        #region Shared methods

        protected static Version GetCurrentVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        protected virtual LoginError GetLoginFailureReason(Exception exception)
        {
            if (exception is Sync.Common.ServiceClients.Common.Exceptions.AuthenticationException) return LoginError.AuthenticationFailed;
            if (exception is Sync.Server.WebServices.StorageService.Client.Common.Exceptions.AuthenticationException) return LoginError.AuthenticationFailed;

            return exception.GetCategory() == ExceptionCategory.Network ?
                LoginError.NetworkFailed :
                LoginError.Other;
        }

        protected virtual void SetStateMachineHandlers(StateMachine<ApplicationStateInfo>.Builder stateMachineBuilder)
        {
            
        }

        protected virtual StateMachine<ApplicationStateInfo>.Builder GetStateMachineBuilderWithTransitions()
        {          
            StateMachine<ApplicationStateInfo>.Builder builder = StateMachine<ApplicationStateInfo>.GetBuilder(new ApplicationStateInfo(ApplicationState.Initializing, ApplicationSubstate.Created));

            return builder.State(ApplicationState.Initializing, ApplicationSubstate.Created)
                .HasTransitionTo(ApplicationState.Initializing, ApplicationSubstate.Initializing)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.Initializing, ApplicationSubstate.Initializing)
                .OnEntry(OnInitializingStateEntered)
                .HasTransitionTo(ApplicationState.Initializing, ApplicationSubstate.RestoringAttempt)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.Initializing, ApplicationSubstate.RestoringAttempt)
                .HasTransitionTo(ApplicationState.WaitingForLogin, ApplicationSubstate.LoadingLocalConfiguration)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.WaitingForLogin, ApplicationSubstate.LoadingLocalConfiguration)
                .OnEntry(OnLoadingLocalConfigurationStateEntered)
                .HasTransitionTo(ApplicationState.WaitingForLogin, ApplicationSubstate.WaitingForCredentials)
                .HasTransitionTo(ApplicationState.WaitingForLogin, ApplicationSubstate.LoggingIn)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.WaitingForLogin, ApplicationSubstate.WaitingForCredentials)
                .OnEntry(OnWaitingForCredentialsStateEntered)
                .HasTransitionTo(ApplicationState.WaitingForLogin, ApplicationSubstate.WaitingForCredentials)
                .HasTransitionTo(ApplicationState.WaitingForLogin, ApplicationSubstate.LoggingIn)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.WaitingForLogin, ApplicationSubstate.LoggingIn)
                .OnEntry(OnLoggingInStateEntered)
                .HasTransitionTo(ApplicationState.WaitingForLogin, ApplicationSubstate.LoggedIn)
                .HasTransitionTo(ApplicationState.WaitingForLogin, ApplicationSubstate.WaitingForCredentials)
                .HasTransitionTo(ApplicationState.WaitingForLogin, ApplicationSubstate.CannotVerifyStoredCredentials)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.WaitingForLogin, ApplicationSubstate.CannotVerifyStoredCredentials)
                .OnEntry(OnCannotVerifyStoredCredentialsStateEntered)
                .HasTransitionTo(ApplicationState.WaitingForLogin, ApplicationSubstate.LoggingIn)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.WaitingForLogin, ApplicationSubstate.LoggedIn)
                .OnEntry(OnLoggedInStateEntered)
                .HasTransitionTo(ApplicationState.WaitingForLogin, ApplicationSubstate.RegisteringClient)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.Syncing, ApplicationSubstate.WaitingToResume)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.Stopped)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.Offline)
                .HasTransitionTo(ApplicationState.Stopping)
                .OnEntry(OnResumingStateEntering)
                .State(ApplicationState.WaitingForLogin, ApplicationSubstate.RegisteringClient)
                .OnEntry(OnRegisteringClientEntered)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.CheckingForReset)
                .HasTransitionTo(ApplicationState.WaitingForLogin, ApplicationSubstate.ClientRegistrationFailed)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.WaitingForLogin, ApplicationSubstate.ClientRegistrationFailed)
                .OnEntry(OnClientRegistrationFailed)
                .HasTransitionTo(ApplicationState.WaitingForLogin, ApplicationSubstate.RegisteringClient)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.Syncing, ApplicationSubstate.CheckingForReset)
                .OnEntry(OnCheckingForResetEntered)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.Updating)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.Syncing, ApplicationSubstate.Updating)
                .OnEntry(OnUpdatingStateEntered)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.StartingExtendedApi)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.Syncing, ApplicationSubstate.StartingExtendedApi)
                .OnEntry(OnStartingExtendedApiStateEntered)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.Stopped)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.Disabled)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.Offline)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.SyncingMetadata)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.Syncing, ApplicationSubstate.Stopped)
                .OnEntry(OnSyncEnabledStateEntered)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.Disabled)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.Offline)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.SyncingMetadata)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.Syncing, ApplicationSubstate.Disabled)
                .OnEntry(OnSyncDisabledStateEntered)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.WaitingToResume)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.SyncingMetadata)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.Syncing, ApplicationSubstate.Offline)
                .OnEntry(OnOfflineStateEntered)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.Stopped)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.Disabled)
                .HasTransitionTo(ApplicationState.Syncing, ApplicationSubstate.SyncingMetadata)
                .HasTransitionTo(ApplicationState.Stopping)
                .State(ApplicationState.Stopping)
                .OnEntry(OnStoppingStateEntered);
        }

        protected virtual void AddServices()
        {
            AddService(timeService);
            AddService(fileSystem);
            AddService(itemsSyncIssuesReporter);
            AddService(syncIssuesTrackingService);
            AddService(taskScheduler);
            AddService(tcpServer);
            AddService(namedPipeServer);
            AddService(httpServer);
            AddService(localConfigurationRepository);
            AddService(ConfigurationManager);
            AddService(itemRepository);
            AddService(personalizationRepositoryService);
            AddService(policyRepository);
            AddService(organizationRepository);
            AddService(fileManager);
            AddService(fileTransferManager);
            AddService(sharingManager);
            AddService(policyManager);
            AddService(itemManager);
            AddService(mappingApplicationDataManager);
            AddService(watcherEventAggregator);
            AddService(watcherManager);
            AddService(localIndexer);
            AddService(messageBusConnectorService, false);
            AddService(serverIndexer, false);
            AddService(spoolfileInfoRepository);
            AddService(spoolManager);
            AddService(syncEngine, false);          
            AddService(organizationManager);
            AddService(shareIconManager, false);
            AddService(applicationStatusLoggingService);
            AddService(mappedFolderLocker);
            AddService(policyReporter);
            AddService(clientUpdateInfoReporter);
        }

        #endregion

        #region Protected methods

        protected void AddService(object obj, bool autostart = true)
        {
            IService service = obj as IService;

            if (service == null)
            {
                throw new ArgumentException("Service must implement IService interface.");
            }

            services.Add(new ServiceDetails(service, autostart));
        }

        protected void AddServiceAfterServiceOfType<T>(object obj, bool autostart = true) where T : class
        {
            IService service = obj as IService;

            if (service == null)
            {
                throw new ArgumentException("Service must implement IService interface.");
            }

            ServiceDetails serviceItem = services.SingleOrDefault(s => s.Service as T != null);

            if (serviceItem == null)
            {
                throw new ArgumentException(string.Format("No service of type {0} registered.", typeof(T)));
            }

            services.Insert(services.IndexOf(serviceItem) + 1, new ServiceDetails(service, autostart));
        }

        protected virtual void OnServerIndexerSucceeded(object sender, EventArgs e)
        {
            if (isStopRequested)
            {
                Logger.Debug("Failed to process server indexer completion on exiting to avoid deadlock.");

                return;
            }

            lock (locker)
            {
                ServerIndexingComplete = true;
                TryToEnableSync();
            }
        }

        protected virtual bool CanExecuteTransition(ApplicationState state)
        {
            return !isStopRequested || state == ApplicationState.Stopping;
        }

        protected IService GetService<TService>()
        {
            return services.Select(item => item.Service)
                .First(service => service is TService);
        }

        protected void ThrowIfStopRequested()
        {
            if (isStopRequested)
            {
                throw new StopException("Stop requested.");
            }
        }

        protected void ExecuteTransition(ApplicationState state, ApplicationSubstate substate = ApplicationSubstate.None)
        {
            if (state != ApplicationState.Stopping)
            {
                ThrowIfStopRequested();
            }

            try
            {
                stateMachine.ExecuteTransition(new ApplicationStateInfo(state, substate));
            }
            catch (InvalidTransitionException e)
            {
                if (((ApplicationStateInfo)e.FromState).State == ApplicationState.Stopping)
                {
                    throw new StopException("Stopping.");
                }

                throw;
            }
        }

        protected void ExecuteTransitionIfAllowed(ApplicationState state, ApplicationSubstate substate = ApplicationSubstate.None)
        {
            if (CanExecuteTransition(state))
            {
                stateMachine.ExecuteTransitionIfAllowed(new ApplicationStateInfo(state, substate));
            }
        }          

        protected void TryToEnableSync()
        {
            if ((ServerIndexingComplete && localIndexer.AllMappedFoldersAreIndexed) 
                || StateInfo.Substate == ApplicationSubstate.Resuming 
                || StateInfo.Substate == ApplicationSubstate.Offline )
            {
                ExecuteTransitionIfAllowed(ApplicationState.Running, ApplicationSubstate.SyncEnabled);
            }
        }

        protected virtual void OnLocalMappedFolderIndexed(object sender, EventArgs eventArgs)
        {
            if (isStopRequested)
            {
                Logger.Debug("Failed to process local indexer completion on exiting to avoid deadlock.");

                return;
            }

            lock (locker)
            {
                TryToEnableSync();
            }
        }

        protected void OnApplicationStopRequested(object sender, EventArgs eventArgs)
        {
            Stop();
        }

        protected void OnServerIndexerFailed(object sender, EventArgs e)
        {
            if (isStopRequested)
            {
                Logger.Debug("Failed to process server indexer completion on exiting to avoid deadlock.");

                return;
            }

            lock (locker)
            {
                ExecuteTransitionIfAllowed(ApplicationState.Running, ApplicationSubstate.Offline);
            }
        }

        protected void OnInvalidCredentials(object sender, EventArgs eventArgs)
        {
            lock (locker)
            {
                Logger.Info("Restarting application, because credentials are no longer accepted.");

                applicationShutdownManager.Restart();
            }
        }

        protected void OnClientResetRequested(object sender, EventArgs e)
        {
            lock (locker)
            {
                Logger.Info("Restarting application and resetting client metadata.");

                applicationShutdownManager.Restart( ApplicationRestartMode.ResetClient);
            }
        }

        protected virtual void AddServiceEventHanlders()
        {
            serverIndexer.Succeeded += OnServerIndexerSucceeded;
            serverIndexer.Failed += OnServerIndexerFailed;
            serverIndexer.InvalidCredentials += OnInvalidCredentials;
            serverIndexer.ClientResetRequested += OnClientResetRequested;
            localIndexer.MappedFolderIndexed += OnLocalMappedFolderIndexed;
            messageBusConnectorService.InvalidCredentials += OnInvalidCredentials;
        }

        protected virtual void RemoveServiceEventHandlers()
        {
            messageBusConnectorService.InvalidCredentials -= OnInvalidCredentials;
            serverIndexer.Succeeded -= OnServerIndexerSucceeded;
            serverIndexer.Failed -= OnServerIndexerFailed;
            serverIndexer.InvalidCredentials -= OnInvalidCredentials;
            serverIndexer.ClientResetRequested -= OnClientResetRequested;
            localIndexer.MappedFolderIndexed -= OnLocalMappedFolderIndexed;
        }

        #endregion

        #region State machine handlers

        protected virtual void OnInitializingStateEntered()
        {
            applicationSettings = applicationSettingsManager.GetSettings();

            localConfigurationRepository.Initialize(applicationSettings.ApplicationFolderPath);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Application Settings: {0}", applicationSettings);
            }

            ConfigureRpcServicesAutoStart();
            InitializeDiagnosticService();
            InitializeStatusLoggingService();
            InitializeServerIndexer();
            ConfigureUpdateDetailsReporterAutoStart();

            thriftServiceNotificationManagers.ForEach(manager => manager.Initialize(
                applicationSettings.KernelObjectNamespace,
                applicationSettings.InstanceID));

            if (applicationSettings.UserName != null && applicationSettings.Password != null)
            {
                podConfigurationKey = PodConfigurationKey.ByUserEmail(applicationSettings.UserName);
                credentials = new PasswordCredentials(applicationSettings.UserName, applicationSettings.Password);
            }
        }

        protected void OnStateChanged(object sender, StateChangedEventArgs<ApplicationStateInfo> e)
        {
            Logger.Info(e.NewState);

            this.RaiseEvent(StateChanged, e);
        }

        protected virtual void OnLoadingLocalConfigurationStateEntered()
        {
            RunApplicationScopeDiagnosticScan();

            ServerCertificateValidationHelper.ConfigureServerCertificateValidation();

            AddServiceEventHanlders();

            IEnumerable<IService> initialServices = services
                .TakeUntilInclusive(item => item.Service is IConfigurationManager)
                .Where(item => item.Autostart)
                .Select(item => item.Service);

            foreach (IService service in initialServices)
            {
                ThrowIfStopRequested();
                service.Start();

                if (service is IFileSystem)
                {
                    InitializeFolders();
                }

                if (service is IConfigurationManager)
                {
                    InitializeConfiguration();
                }
            }
        }

        protected virtual void InitializeConfiguration()
        {
            ConfigurationManager.LoadLocalConfiguration();

            EnsureCredentials();
            InitializeClientInfo();

            ConfigureDiagnosticServiceClient();
            ConfigureLocatorServiceClient();
            EnsureUnifiedLoginExternalUrls();
        }

        protected virtual void OnClientRegistrationFailed()
        {
            ScheduleNextClientRegistrationAttempt();
        }

        protected virtual void OnLoggingInStateEntered()
        {
            try
            {
                UnsafeLoggingInStateEntered();
            }
            catch (Exception exception)
            {
                ProcessLoginException(exception);
            }
        }

        protected void UnsafeLoggingInStateEntered()
        {
            if (podConfigurationKey == null)
            {
                throw new InvalidOperationException("No Pod configuration location provided.");
            }

            if (credentials == null)
            {
                throw new InvalidOperationException("No credentials provided.");
            }

            isLoggedIn = false;
            haveUnverifiedCredentials = false;

            var uponRestartCredentials = credentials as TokenCredentials;

            if (uponRestartCredentials != null &&
                string.IsNullOrWhiteSpace(uponRestartCredentials.Token.Token))
            {
                return;
            }

            bool skipServiceConfigurationLoading = false;

            if (uponRestartCredentials != null && this.ConfigurationManager.CurrentConfiguration.Service != null)
            {
                if (!(podConfigurationKey is PodConfigurationByIdKey) ||
                    ((PodConfigurationByIdKey)podConfigurationKey).PodId == this.ConfigurationManager.CurrentConfiguration.Service.PodId)
                {
                    // This is Token Authentication login with the same pod as before.
                    skipServiceConfigurationLoading = true;
                }
            }

            if (!skipServiceConfigurationLoading)
            {
                LoadServiceConfiguration();
            }

            ApplyCurrentServiceConfiguration();

            try
            {
                AuthenticationResult authenticationResult = authenticationManager.AuthenticateWith(credentials);

                authTokenManager.OnTokenObtained(authenticationResult.AccessToken.Token);

                LoadUserConfiguration(authenticationResult.AccessToken, unifiedLoginExternalUrls);
            }
            catch (Exception e)
            {
                LoginError failureReason = GetLoginFailureReason(e);

                if (skipServiceConfigurationLoading && failureReason == LoginError.AuthenticationFailed)
                {
                    // Using Token Auth on different pod, trying to configure services again.
                    LoadServiceConfiguration();
                    ApplyCurrentServiceConfiguration();

                    AuthenticationResult authenticationResult = authenticationManager.AuthenticateWith(credentials);

                    authTokenManager.OnTokenObtained(authenticationResult.AccessToken.Token);

                    LoadUserConfiguration(authenticationResult.AccessToken, unifiedLoginExternalUrls);
                }
                else
                {
                    throw;
                }
            }

            ApplyCurrentUserConfiguration();

            isLoggedIn = true;
            ResetReloginAttempts();
        }            

        protected void ProcessLoginException(Exception ex)
        {
            var exitLoginError = GetLoginFailureReason(ex);

            this.RaiseEvent(LoginFailed, new LoginFailedEventArgs(exitLoginError));

            if (IsCredentialUpdateNeeded(exitLoginError) || !ConfigurationManager.CurrentConfiguration.IsComplete)
            {
                ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.WaitingForCredentials);
            }
            else
            {
                haveUnverifiedCredentials = true;
            }
        }

        protected virtual bool IsCredentialUpdateNeeded(LoginError loginError)
        {
            return loginError == LoginError.AuthenticationFailed;
        }

        protected void OnWaitingForCredentialsStateEntered()
        {
            ResetReloginAttempts();
        }

        protected void OnCannotVerifyStoredCredentialsStateEntered()
        {
            ScheduleNextRelogin();
        }

        protected void OnLoggedInStateEntered()
        {
            metadataServiceClient.Initialize(serviceClientConfigurationManager.MetadataServiceConfiguration);

            ReconfigureLogger();
        }

        protected virtual void OnCheckingForResetEntered()
        {
            if (applicationSettings.ResetClient.GetValueOrDefault())
            {
                ResetClient();
            }

            RunUserScopeDiagnosticScan();

            ExecuteTransition(ApplicationState.Running, ApplicationSubstate.Updating);
        }

        protected void ResetClient()
        {
            new ApplicationResetClientCommand(configurationManager, fileSystem, Logger).Execute();
        }

        protected virtual void FinishLoginSuccessfully(bool isSetupInProgress)
        {
            ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.RegisteringClient);
        }

        protected void OnUpdatingStateEntered()
        {
            IEnumerable<IService> restServices = services
                .SkipUntilInclusive(item => item.Service is IConfigurationManager)
                .Where(item => item.Autostart)
                .Select(item => item.Service);

            foreach (IService service in restServices)
            {
                ThrowIfStopRequested();
                service.Start();
            }

            this.EnsureServiceEnabled<MessageBusConnectorService>();
            this.EnsureServiceEnabled<IServerIndexer>();
            
            policyManager.CheckIfApprovedPolicyNeedsToBeApplied();
            policyManager.EnsureEffectivePolicyApplied();

            ExecuteTransition(ApplicationState.Running, ApplicationSubstate.StartingExtendedApi);
        }

        protected virtual void AfterClientRegistered()
        {
            lock (locker)
            {
                ExecuteTransition(ApplicationState.Running, ApplicationSubstate.CheckingForReset);
            }
        }

        protected void OnRegisteringClientEntered()
        {
            lock (locker)
            {
                try
                {
                    clientDetailsReporter.ReportClientDetails(
                        metadataServiceClient,
                        clientInfo,
                        configurationManager.CurrentConfiguration.Client.IsFirstRun);

                    clientUpdateInfoReporter.SetClientUpdateInfo(new ClientUpdateInfo(
                        clientInfo.ID,
                        configurationManager.CurrentConfiguration.User.UserID.ToString(),
                        serviceClientConfigurationManager.UpdateServiceClientConfiguration.BaseUri.ToString(),
                        configurationManager.CurrentConfiguration.User.OrganizationId.Value));

                    ConfigurationManager.SaveLocalConfiguration();
                    EnsureAppDataUserDataFolder();
                }
                catch (Exception e)
                {
                    ProcessClientRegistrationException(e);

                    return;
                }

                ResetClientRegistrationAttempts();

                AfterClientRegistered();
            }
        }               

        protected virtual void ProcessClientRegistrationException(Exception e)
        {
            Logger.ErrorException(e, "Failed to register client");

            this.RaiseEvent(ClientRegistrationFailed, new ClientRegistrationFailedEventArgs());

            ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.RegisteringClientFailed);
        }

        protected void OnResumingStateEntering()
        {
            this.EnsureServiceEnabled<MessageBusConnectorService>();
            this.EnsureServiceEnabled<IServerIndexer>();
        }

        protected void OnSyncEnabledStateEntered()
        {
            this.EnsureServiceEnabled<ISpoolManager>();
            this.EnsureServiceEnabled<ISyncEngine>();
            this.EnsureServiceEnabled<IShareIconManager>();
        }

        protected void OnSyncDisabledStateEntered()
        {
            this.EnsureServiceDisabled<ISyncEngine>();
            this.EnsureServiceDisabled<ISpoolManager>();
            this.EnsureServiceDisabled<IServerIndexer>();
            this.EnsureServiceDisabled<MessageBusConnectorService>();
        }

        protected void OnOfflineStateEntered()
        {
            this.EnsureServiceDisabled<ISyncEngine>();
            this.EnsureServiceDisabled<ISpoolManager>();
        }

        protected void OnStoppingStateEntered()
        {
            RemoveServiceEventHandlers();

            StopServices();
        }

        protected void RunUserScopeDiagnosticScan()
        {
            bool autoFix = !this.ApplicationSettings.DisableAutoRecovery;

            if (this.ApplicationSettings.EnableDiagnostic)
            {
                Logger.Info("Run full self diagnostic for current user issues.");
                this.RunDiagnosticScan(SyncEngineKnownIssueIds.FullUserDiagnosticSet, autoFix);
            }
            else
            {
                Logger.Info("Run quick self diagnostic for current user issues.");
                this.RunDiagnosticScan(SyncEngineKnownIssueIds.QuickUserDiagnosticSet, autoFix);
            }
        }

        protected void RunApplicationScopeDiagnosticScan()
        {
            bool autoFix = !this.ApplicationSettings.DisableAutoRecovery;

            if (this.ApplicationSettings.EnableDiagnostic)
            {
                Logger.Info("Run full self diagnostic for application context issues.");
                this.RunDiagnosticScan(SyncEngineKnownIssueIds.FullApplicationDiagnosticSet, autoFix);
            }
            else
            {
                Logger.Info("Run quick self diagnostic for application context issues.");
                this.RunDiagnosticScan(SyncEngineKnownIssueIds.QuickApplicationDiagnosticSet, autoFix);
            }

        }

        protected void RunDiagnosticScan(SelfDiagnosticKnownIssueId[] issueIds, bool enableAutoRecovery)
        {
            IEnumerable<SelfDiagnosticScanIssue> fixedIssues = selfDiagnosticService.RunDiagnosticScan(issueIds, enableAutoRecovery)
                .Issues.Where(x => x.IsFixed).ToList();

            this.RaiseEvent(SelfDiagnosticCompleted, new SelfDiagnosticCompletedEventArgs(fixedIssues.Select(x => x.KnownIssueId.Name)));
        }

        protected void InitializeClientInfo()
        {
            var clientDetails = clientDetailsProvider.GetClientDetails();

            clientInfo = new Client(
                this.ConfigurationManager.CurrentConfiguration.Client.ClientID,
                applicationSettings.ClientType,
                CurrentVersion.ToString(3),
                ClientHelper.GetMachineName(),
                null,
                ClientHelper.GetOSType(),
                ClientHelper.GetOSVersion(),
                clientDetails);

            GlobalDiagnosticsContext.Set("Client.ID", clientInfo.ID.ToString());
            GlobalDiagnosticsContext.Set("Client.Version", clientInfo.Version);
            GlobalDiagnosticsContext.Set("Client.OSVersion", clientInfo.OSVersion);
            GlobalDiagnosticsContext.Set("Client.OSType", clientInfo.OSType);
            GlobalDiagnosticsContext.Set("ApplicationName", CommonResources.ApplicationName);

            clientInfoManager.SetAsCurrent(clientInfo);
        }

        protected void EnsureExtendedApiStarted()
        {
            if (((IService)tcpServer).Status == ServiceStatus.Started)
            {
                tcpServer.StartExtendedApi();
            }

            if (((IService)namedPipeServer).Status == ServiceStatus.Started)
            {
                namedPipeServer.StartExtendedApi();
            }

            if (((IService)httpServer).Status == ServiceStatus.Started)
            {
                httpServer.StartExtendedApi();
            }
        }

        protected void EnsureServiceEnabled<TService>()
        {
            IService service = GetService<TService>();

            if (service.Status == ServiceStatus.Started)
            {
                return;
            }

            if (service.CanStart)
            {
                service.Start();
            }
            else if (service.CanResume)
            {
                service.Resume();
            }
            else
            {
                throw new SyncException(string.Format("Cannot start/resume service '{0}'.", service.DisplayName));
            }
        }

        protected void EnsureServiceDisabled<TService>()
        {
            IService service = GetService<TService>();

            if (service.Status.IsOneOf(ServiceStatus.Undefined, ServiceStatus.Paused))
            {
                return;
            }

            if (service.CanSuspend)
            {
                service.Suspend();
            }
            else
            {
                throw new SyncException(string.Format("Cannot suspend service '{0}'.", service.DisplayName));
            }
        }

        #endregion

        #region Private Methods

        private static string GetBuildConfigurationName()
        {
#if DEBUG
            return "Debug";
#else
            return "Release";
#endif
        }

        private static string CombineUris(string uri1, string uri2)
        {
            return string.Format("{0}/{1}", uri1.TrimEnd('/'), uri2.TrimStart('/'));
        }

        private void OnStartingExtendedApiStateEntered()
        {
            EnsureExtendedApiStarted();

            lock (locker)
            {
                TryToEnableSync();
            }
        }

        private void EnsureUnifiedLoginExternalUrls()
        {
            if (this.ConfigurationManager.CurrentConfiguration.User != null)
            {
                unifiedLoginExternalUrls = this.ConfigurationManager.CurrentConfiguration.User.UnifiedLoginExternalUrls;
            }
        }

        private void EnsureCredentials()
        {
            UserConfiguration userConfiguration = this.ConfigurationManager.CurrentConfiguration.User;

            if (credentials == null && userConfiguration != null)
            {
                podConfigurationKey = PodConfigurationKey.ByUserEmail(userConfiguration.UserName);
                credentials = userConfiguration.Credentials;
            }
        }

        private void InitializeFolders()
        {
            Logger.Info("Application folder path: '{0}'.", applicationSettings.ApplicationFolderPath);

            if (!fileSystem.FolderExists(applicationSettings.ApplicationFolderPath))
            {
                fileSystem.CreateFolder(applicationSettings.ApplicationFolderPath);
            }

            if (!fileSystem.CanCreateSubfoldersAndFilesInFolder(applicationSettings.ApplicationFolderPath))
            {
                throw new SyncException("Access to data folder is denied.");
            }
        }

        private void ApplyCurrentUserConfiguration()
        {
            ConfigureServiceClients(this.ConfigurationManager.CurrentConfiguration.User);
        }

        private void ApplyCurrentServiceConfiguration()
        {
            ConfigureServiceClients(this.ConfigurationManager.CurrentConfiguration.Service);
        }

        private void ConfigureDiagnosticServiceClient()
        {
            Uri diagnosticServiceUri = this.ApplicationSettings.DiagnosticServiceBaseUri;

            if (this.ConfigurationManager.CurrentConfiguration.Service != null)
            {
                diagnosticServiceUri = this.ConfigurationManager.CurrentConfiguration.Service.DiagnosticServiceUri;
            }

            serviceClientConfigurator
                .SetCustomizationID(applicationSettings.CustomizationID)
                .SetClientInfo(clientInfo)
                .SetRequestTimeout(DefaultRequestTimeout)
                .SetDiagnosticServiceUri(diagnosticServiceUri);

            ReconfigureLogger();
        }

        private void ConfigureLocatorServiceClient()
        {
            locatorServiceClientConfigurator.Configure(
                new Sync.Common.ServiceClients.Common.ServiceClientConfiguration(
                    applicationSettings.LocatorServiceBaseUri,
                    DefaultRequestTimeout,
                    clientInfo.UserAgent,
                    (IWebProxy)null));
        }

        private void ConfigureServiceClients(ServiceConfiguration serviceConfiguration)
        {
            podAuthServiceClientConfigurator.Configure(
                new Sync.Common.ServiceClients.Common.ServiceClientConfiguration(
                    serviceConfiguration.AuthServiceUri,
                    DefaultRequestTimeout,
                    clientInfo.UserAgent,
                    null));

            Uri metadataServiceUri = new Uri(CombineUris(serviceConfiguration.MetadataServiceUri.ToString(), string.Format("v{0}/", MetadataApiVersion.ToString(2))));
            Uri updateServiceUri = new Uri(CombineUris(serviceConfiguration.UpdateServiceUri.ToString(), string.Format("v{0}", UpdateServiceApiVersion.ToString(2))));
            Uri messageBusUri = new Uri(serviceConfiguration.MessageBusUri.ToString().TrimEnd('/'));

            serviceClientConfigurator
                .SetStorageServiceUri(serviceConfiguration.StorageServiceUri)
                .SetMessageBusUri(messageBusUri)
                .SetKmsUri(serviceConfiguration.KmsUri)
                .SetDiagnosticServiceUri(serviceConfiguration.DiagnosticServiceUri)
                .SetMetadataServiceUri(metadataServiceUri)
                .SetUpdateServiceUri(updateServiceUri);

            serviceClientConfigurator
                .SetCustomizationID(applicationSettings.CustomizationID)
                .SetClientInfo(clientInfo)
                .SetRequestTimeout(DefaultRequestTimeout);
        }

        private void ConfigureServiceClients(UserConfiguration userConfiguration)
        {
            var accessTokenCredentials = userConfiguration.Credentials as TokenCredentials;

            if (accessTokenCredentials == null)
            {
                throw new InvalidOperationException("Token credentials is not provided yet");
            }

            serviceClientConfigurator
                .SetToken(accessTokenCredentials.Token.Token)
                .SetOrganizationID(userConfiguration.OrganizationId.Value)
                .SetUserIdentity(userConfiguration.UserID);
        }

        private void ReconfigureLogger()
        {
            LoggerHelper.SetDiagnosticServiceUrl(this.serviceClientConfigurationManager.DiagnosticServiceConfiguration.BaseUri);
        }

        private void ConfigureRpcServicesAutoStart()
        {
            services.First(item => item.Service is IRpcServer<TcpThriftServerConfiguration>).Autostart = applicationSettings.EnableTcpServer;
            services.First(item => item.Service is IRpcServer<NamedPipeThriftServerConfiguration>).Autostart = applicationSettings.EnableNamedPipeServer;
            services.First(item => item.Service is IRpcServer<HttpThriftServerConfiguration>).Autostart = applicationSettings.EnableHttpServer;
        }

        private void ConfigureUpdateDetailsReporterAutoStart()
        {
            var clientUpdateInfoReporter = Services.First(s => s.Service is IClientUpdateInfoReporter);

            clientUpdateInfoReporter.Autostart = !applicationSettings.DisableAutoUpdate;
        }

        private void InitializeDiagnosticService()
        {
            diagnosticService.Initialize(
                services
                    .Select(item => item.Service)
                    .OfType<IDiagnosticStateProvider>()
                    .ToArray());
        }

        private void InitializeStatusLoggingService()
        {
            applicationStatusLoggingService.Initialize(this);
        }

        private void InitializeServerIndexer()
        {
            serverIndexer.Initialize(
                applicationSettings.EnablePollingEventSource,
                applicationSettings.EnableMessageBusEventSource,
                applicationSettings.EventPollingPeriod);
        }

        private void EnsureAppDataUserDataFolder()
        {
            if (!fileSystem.FolderExists(ConfigurationManager.AppDataUserDataFolderPath))
            {
                fileSystem.CreateFolder(ConfigurationManager.AppDataUserDataFolderPath);
            }
        }

        private void InternalLogin(bool isSetupInProgress)
        {
            ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.LoggingIn);

            if (isLoggedIn)
            {
                ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.Logged);

                if (isSetupInProgress)
                {
                    ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.ConfiguringSyncFolder);
                }
                else
                {
                    FinishLoginSuccessfully(isSetupInProgress);
                }
            }
            else
            {
                if (haveUnverifiedCredentials)
                {
                    ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.CannotVerifyStoredCredentials);
                }
                else
                {
                    ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.WaitingForCredentials);
                }
            }
        }

        private void ResetReloginAttempts()
        {
            reloginAttemptCounter = 0;
            reloginInterval = InitialReloginInterval;
        }

        private void ScheduleNextRelogin()
        {
            reloginAttemptCounter++;

            if ((reloginAttemptCounter % 10) == 0 && reloginInterval < MaximumReloginInterval)
            {
                reloginInterval = Functions.Min(MaximumReloginInterval, reloginInterval.MultiplyBy(2));
            }

            Logger.Debug("Scheduling next login attempt {0} after {1}.", reloginAttemptCounter, reloginInterval);

            taskScheduler.AddTask(
                new ReloginTask(this),
                taskGroupID,
                reloginInterval,
                null);            
        }

        private void ResetClientRegistrationAttempts()
        {
            clientReregistrationAttemptCounter = 0;
            clientReregistrationInterval = InitialClientReregistrationInterval;
        }

        private void ScheduleNextClientRegistrationAttempt()
        {
            clientReregistrationAttemptCounter++;

            if ((clientReregistrationAttemptCounter % 10) == 0 && clientReregistrationInterval < MaximumClientReregistrationInterval)
            {
                clientReregistrationInterval =
                    Functions.Min(MaximumClientReregistrationInterval,
                        clientReregistrationInterval.MultiplyBy(2));
            }

            Logger.Info("Scheduling next client registration task attempt {0} after {1}", clientReregistrationAttemptCounter, clientReregistrationInterval);

            taskScheduler.AddTask(new ClientReregistrationTask(this), taskGroupID,
                    clientReregistrationInterval, null);
        }

        private void LoadServiceConfiguration()
        {
            ServiceConfiguration serviceConfiguration = serviceConfigurationLoader.LoadServiceConfiguration(
                applicationSettings.CustomizationID,
                podConfigurationKey);

            ConfigurationManager.SetServiceConfiguration(serviceConfiguration);
        }

        private void LoadUserConfiguration(AccessToken accessToken, UnifiedLoginExternalUrls unifiedLoginExternalUrls)
        {
            UserConfiguration userConfiguration = userConfigurationLoader.LoadUserConfiguration(new TokenCredentials(accessToken), unifiedLoginExternalUrls);

            ConfigurationManager.SetUserConfiguration(userConfiguration);
        }

        private void StopServices()
        {
            services
                .Select(item => item.Service)
                .Reverse()
                .Where(service => service.CanStop)
                .ForEach(service => service.Stop(ErrorMode.Log));
        }
        #endregion

        #region ReloginTask class

        private class ReloginTask : Task
        {
            private static readonly Logger TaskLogger = LogManager.GetCurrentClassLogger();
            private readonly SyncEngineApplicationService applicationService;

            public ReloginTask(SyncEngineApplicationService applicationService) : base(TaskLogger)
            {
                this.applicationService = applicationService;
            }

            protected override void DoWork()
            {
                applicationService.Relogin();
            }
        }

        private class ClientReregistrationTask : Task
        {
            private static readonly Logger TaskLogger = LogManager.GetCurrentClassLogger();
            private readonly SyncEngineApplicationService applicationService;            

            public ClientReregistrationTask(SyncEngineApplicationService applicationService) : base(TaskLogger)
            {
                this.applicationService = applicationService;
            }

            protected override void DoWork()
            {
                if (applicationService.StateInfo.State == ApplicationState.Registering &&
                   applicationService.StateInfo.Substate == ApplicationSubstate.RegisteringClientFailed)
                {
                    applicationService.ExecuteTransition(ApplicationState.Registering, ApplicationSubstate.RegisteringClient);
                }
            }
        }
        #endregion
    }
}
