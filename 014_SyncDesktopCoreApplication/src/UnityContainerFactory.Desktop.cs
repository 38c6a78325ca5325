/*
 * Builds the Unity dependency-injection container for the desktop sync application by mapping
 * interfaces onto implementations. GetContainer creates a new UnityContainer and fills it in
 * stages. Private static helpers each register one group: database repositories, file system,
 * service clients, self-diagnostics, sync issues and the sync engine. The remaining groups are
 * registered inline between those calls. Every stage is a fluent chain on the same container,
 * which is the only state the helpers share. Unity builds nothing until a resolve, so registration
 * order does not decide construction order, and a later registration of the same type and name
 * replaces an earlier one.
 */
using Microsoft.Practices.Unity;

using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Common.Logging;
using Sync.Common.ServiceClients.Locator;
using Sync.Common.ServiceClients.Locator.Impl;
using Sync.Common.ServiceClients.Metadata;
using Sync.Common.ServiceClients.Metadata.Impl;
using Sync.Common.ServiceClients.PodAuth;
using Sync.Common.ServiceClients.Update.Impl;
using Sync.Common.Utils.Cryptography;
using Sync.Common.Utils.Logging;
using Sync.Desktop.Core.Application.Impl;
using Sync.Desktop.Core.Application.Impl.SyncIssues;
using Sync.Desktop.Core.Application.SelfDiagnostic;
using Sync.Desktop.Core.Application.Shell;
using Sync.Desktop.Core.Application.Shell.Impl;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.Cryptography;
using Sync.Desktop.Core.Common.Cryptography.Impl;
using Sync.Desktop.Core.Common.Diagnostics;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.IO.Impl;
using Sync.Desktop.Core.Common.MappingsValidation;
using Sync.Desktop.Core.Common.Repository;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Common.Time.Impl;
using Sync.Desktop.Core.Common.Time.Logging;
using Sync.Desktop.Core.Common.Unity;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Configuration.Impl;
using Sync.Desktop.Core.Configuration.Impl.Local;
using Sync.Desktop.Core.Configuration.Impl.Server;
using Sync.Desktop.Core.Contacts;
using Sync.Desktop.Core.Contacts.Impl;
using Sync.Desktop.Core.Contacts.Repository;
using Sync.Desktop.Core.Contacts.Repository.Impl;
using Sync.Desktop.Core.Diagnostics;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic.Impl;
using Sync.Desktop.Core.Engine;
using Sync.Desktop.Core.Engine.Impl;
using Sync.Desktop.Core.Engine.Impl.Spooling;
using Sync.Desktop.Core.Engine.Impl.Spooling.Impl;
using Sync.Desktop.Core.Indexer.Local;
using Sync.Desktop.Core.Indexer.Local.Impl;
using Sync.Desktop.Core.Indexer.Local.Impl.Queue;
using Sync.Desktop.Core.Indexer.Local.Impl.Watchers;
using Sync.Desktop.Core.Indexer.Server;
using Sync.Desktop.Core.Indexer.Server.Impl;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Impl;
using Sync.Desktop.Core.Items.Impl.Services;
using Sync.Desktop.Core.Items.Impl.Services.Repository;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.Personalization;
using Sync.Desktop.Core.Items.Personalization.Impl;
using Sync.Desktop.Core.Items.SyncIssues;
using Sync.Desktop.Core.Items.SyncIssues.Impl;
using Sync.Desktop.Core.Items.UnsupportedNames;
using Sync.Desktop.Core.Items.UnsupportedNames.Impl;
using Sync.Desktop.Core.Notification;
using Sync.Desktop.Core.Policies;
using Sync.Desktop.Core.Policies.Impl;
using Sync.Desktop.Core.Storage;
using Sync.Desktop.Core.Storage.Impl;
using Sync.Desktop.Core.Thrift.Common.Notifications;
using Sync.Desktop.Core.Thrift.Common.Notifications.Impl;
using Sync.Desktop.Resources;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;
using Sync.Server.WebServices.StorageService.Client.ClientService;
using Sync.Server.WebServices.StorageService.Client.ClientService.Impl;
using Sync.Server.WebServices.StorageService.Client.ContactService;
using Sync.Server.WebServices.StorageService.Client.ContactService.Impl;
using Sync.Server.WebServices.StorageService.Client.DiagnosticService;
using Sync.Server.WebServices.StorageService.Client.DiagnosticService.Impl;
using Sync.Server.WebServices.StorageService.Client.KmsService;
using Sync.Server.WebServices.StorageService.Client.KmsService.Impl;
using Sync.Server.WebServices.StorageService.Client.MessageBus;
using Sync.Server.WebServices.StorageService.Client.MessageBus.Impl;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices;
using Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices.Impl;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl;

namespace Sync.Desktop.Core.Application
{
    /// <summary>
    /// The class is abstract but declares no abstract members, so it is only used through a derived
    /// class. GetContainer is its only virtual member; the grouping helpers are private and static
    /// and cannot be overridden.
    /// </summary>
    public abstract class UnityContainerFactory
    {
        /// <summary>
        /// Each call returns a separate container with its own registrations and therefore its own
        /// instances, so callers that need one shared object graph must keep the returned container
        /// rather than call this again. An override can call the base method and then re-register a
        /// type to swap its implementation, because Unity keeps the last registration for a given
        /// type and name.
        /// </summary>
        public virtual IUnityContainer GetContainer()
        {
            var container = new UnityContainer();

            // The helpers return the container only to allow chaining; the results are ignored
            // here because every helper changes this same instance.
            RegisterDbRepositoryTypes(container);
            RegisterFileSystemTypes(container);
            RegisterServiceClientTypes(container);
            RegisterSelfDiagnosticTypes(container);
            RegisterSyncIssueTypes(container);

            // The logger configurator is the only named registration in this chain, keyed by the
            // class name "NLogTimeLoggerConfigurator". An unnamed Resolve<ILoggerConfigurator>()
            // will not find it, while ResolveAll<ILoggerConfigurator>() returns it together with
            // any other named configurators.
            container
                .RegisterTypeAsSingleton<ITimeService, ApplicationTimeService>()
                .RegisterType<ILoggerConfigurator, NLogTimeLoggerConfigurator>(typeof(NLogTimeLoggerConfigurator).Name)
                .RegisterTypeAsSingleton<ITaskScheduler, TaskScheduler>()
                .RegisterTypeAsSingleton<IAwaiter, Awaiter>()
                .RegisterTypeAsSingleton<ISymmetricEncryptor, DataProtectionEncryptor>()
                .RegisterTypeAsSingleton<IHasher, Hasher>()
                .RegisterTypeAsSingleton<IHashAlgorithmFactory, Sha256AlgorithmFactory>();

            // IConfigurationProvider and IConfigurationManager are mapped onto
            // ConfigurationManager without a lifetime of their own, and the concrete type gets its
            // own RegisterTypeAsSingleton entry. In Unity a mapping resolves through the concrete
            // type's registration, so both interfaces take whatever lifetime that entry sets.
            // ItemManager uses the same pattern for IMappingProvider, IMappingManager and
            // IItemManager. It does not matter that the mappings come after the concrete entry,
            // because they are only combined at resolve time. IItemManagerConfigurationProvider is
            // mapped with plain RegisterType, and its implementation has no entry of its own in
            // this file, so Unity's default applies and each resolve creates a new instance.
            container
                .RegisterType<IConfigurationProvider, ConfigurationManager>()
                .RegisterType<IConfigurationManager, ConfigurationManager>()
                .RegisterTypeAsSingleton<ConfigurationManager>()
                .RegisterTypeAsSingleton<IDefaultConfigurationProvider, ApplicationDefaultConfigurationProvider>()
                .RegisterTypeAsSingleton<IUserConfigurationLoader, UserConfigurationLoader>()
                .RegisterTypeAsSingleton<IServiceConfigurationLoader, ServiceConfigurationLoader>()
                .RegisterTypeAsSingleton<IAppliedPolicyProviderFactory, AppliedPolicyProviderFactory>()
                .RegisterTypeAsSingleton<IPolicyRuleSetApplierFactory, PolicyRuleSetApplierFactory>()
                .RegisterTypeAsSingleton<ISupportedPathsManager, SupportedPathsManager>()
                .RegisterTypeAsSingleton<IMappingValidator, MappingValidator>()
                .RegisterTypeAsSingleton<ISyncFolderPathStartupValidator, SyncFolderPathStartupValidator>()
                .RegisterTypeAsSingleton<IMappedFolderPathValidator, MappedFolderPathValidator>()
                .RegisterTypeAsSingleton<IMappingSettingsManager, MappingSettingsManager>()
                .RegisterTypeAsSingleton<ISelectiveSyncSettingsManager, SelectiveSyncSettingsManager>()
                .RegisterTypeAsSingleton<ItemManager>()
                .RegisterType<IMappingProvider, ItemManager>()
                .RegisterType<IMappingManager, ItemManager>()
                .RegisterType<IItemManager, ItemManager>()
                .RegisterType<IItemManagerConfigurationProvider, ItemManagerConfigurationProvider>()
                .RegisterTypeAsSingleton<IClientDetailsReporter, ClientDetailsReporter>();

            // AuthenticationManager follows the concrete-plus-mappings pattern, so
            // IAuthenticationManager and IAccessCodeProvider both resolve through the
            // AuthenticationManager entry. IAuthTokenManager is registered on its own.
            container
                .RegisterTypeAsSingleton<AuthenticationManager>()
                .RegisterType<IAuthenticationManager, AuthenticationManager>()
                .RegisterType<IAccessCodeProvider, AuthenticationManager>()
                .RegisterTypeAsSingleton<IAuthTokenManager, AuthTokenManager>();

            // The sync engine group sits between the authentication and general application
            // registrations. Since objects are only built on resolve, moving this call would not
            // change which objects are created.
            RegisterSyncEngineTypes(container);

            // This chain mixes both patterns. ClientInfoManager is shared by IClientInfoManager
            // and IClientInfoProvider through its concrete entry. NetworkConnectionStateExchange
            // and LocalIndexingRequestQueueSource instead get a separate RegisterTypeAsSingleton
            // call for each interface they serve. IApplicationDataFolderBasedSettingsManager is
            // mapped with plain RegisterType, and its implementation has no entry of its own in
            // this file, so each resolve creates a new instance.
            container
                .RegisterType<IApplicationDataFolderBasedSettingsManager, ApplicationDataFolderBasedSettingsManager>()
                .RegisterTypeAsSingleton<IWeblinksService, WeblinksService>()
                .RegisterTypeAsSingleton<IExplicitPermissionsManager, ExplicitPermissionsManager>()
                .RegisterTypeAsSingleton<IUnifiedLoginSettingsProvider, UnifiedLoginSettingsProvider>()
                .RegisterTypeAsSingleton<ClientInfoManager>()
                .RegisterType<IClientInfoManager, ClientInfoManager>()
                .RegisterType<IClientInfoProvider, ClientInfoManager>()
                .RegisterTypeAsSingleton<ILogoutService, LogoutService>()
                .RegisterTypeAsSingleton<IClientUpdateInfoReporter, ClientUpdateInfoReporter>()
                .RegisterTypeAsSingleton<IItemsApplicationSettingsProvider, ItemsApplicationsSettingsProvider>()
                .RegisterTypeAsSingleton<IPolicyReporter, PolicyReporter>()
                .RegisterTypeAsSingleton<ISyncScheduleProvider, SyncScheduleProvider>()
                .RegisterTypeAsSingleton<IClientCommandProcessor, ClientCommandProcessor>()
                .RegisterTypeAsSingleton<IMappedFolderLocker, MappedFolderLocker>()
                .RegisterTypeAsSingleton<IHttpThriftServiceNotificationManager, HttpThriftServiceNotificationManager>()
                .RegisterTypeAsSingleton<INamedPipeThriftServiceNotificationManager, NamedPipeThriftServiceNotificationManager>()
                .RegisterTypeAsSingleton<ITcpThriftServiceNotificationManager, TcpThriftServiceNotificationManager>()
                .RegisterTypeAsSingleton<ITopLevelFoldersWrappersProvider, TopLevelFoldersWrappersProvider>()
                .RegisterTypeAsSingleton<ITopLevelFolderResolver, TopLevelFolderResolver>()
                .RegisterTypeAsSingleton<INotificationSettingsProvider, NotificationSettingsProvider>()
                .RegisterTypeAsSingleton<IPolicyManager, PolicyManager>()
                .RegisterTypeAsSingleton<IOrganizationManager, OrganizationManager>()
                .RegisterTypeAsSingleton<INetworkConnectionStateNotifier, NetworkConnectionStateExchange>()
                .RegisterTypeAsSingleton<INetworkConnectionStateExchange, NetworkConnectionStateExchange>()
                .RegisterTypeAsSingleton<IMessageBusConnectorService, MessageBusConnectorService>()
                .RegisterTypeAsSingleton<IApplicationStatusLoggingService, ApplicationStatusLoggingService>()
                .RegisterTypeAsSingleton<IRemapFolderPathValidator,RemapFolderPathValidator>()
                .RegisterTypeAsSingleton<IRemapService,RemapService>()
                .RegisterTypeAsSingleton<IRandomKeyGenerator,RandomKeyGenerator>()
                .RegisterTypeAsSingleton<IWebCommandManager, WebCommandManager>()
                .RegisterTypeAsSingleton<IAsyncDiagnosticReportCreator, AsyncDiagnosticReportCreator>()
                .RegisterTypeAsSingleton<IWiper, Wiper>()
                .RegisterTypeAsSingleton<IWipeService, WipeService>()
                .RegisterTypeAsSingleton<IMailAttachmentManager, MailAttachmentManager>()
                .RegisterTypeAsSingleton<IShareIconManager, DefaultShareIconManager>()
                .RegisterTypeAsSingleton<ILocalIndexer, LocalIndexer>()
                .RegisterTypeAsSingleton<IBlockingInternalLocalIndexingQueue, LocalIndexingRequestQueueSource>()
                .RegisterTypeAsSingleton<IInternalLocalIndexingQueue, LocalIndexingRequestQueueSource>()
                .RegisterTypeAsSingleton<ILocalIndexingRequestQueue, LocalIndexingRequestQueueSource>()
                .RegisterTypeAsSingleton<IWatcherEventAggregator, WindowsWatcherEventAggregatorService>()
                .RegisterTypeAsSingleton<IWatcherManager, WindowsWatcherManager>()
                .RegisterTypeAsSingleton<ISpoolManager, SpoolManager>()
                .RegisterTypeAsSingleton<IServerIndexer, ServerIndexer>()
                .RegisterTypeAsSingleton<IInternalStorageEventSource, InternalStorageEventAggregator>()
                .RegisterTypeAsSingleton<ISharingManager, SharingManager>()
                .RegisterTypeAsSingleton<IFileTransferManager, FileTransferManager>()
                .RegisterTypeAsSingleton<IFileManager, FileManager>();

            // The extension is added as the final step, after every mapping above, so the
            // container handed back already carries it.
            container.AddNewExtension<DiagnosticsContainerExtension>();

            // The factory keeps no reference to the container it built, so the caller owns it,
            // including disposing it and the instances it holds.
            return container;
        }

        /// <summary>
        /// Registers the four sync-issue services, all through RegisterTypeAsSingleton.
        /// GetContainer calls this last among the helpers it runs before the inline chains.
        /// </summary>
        private static IUnityContainer RegisterSyncIssueTypes(IUnityContainer unityContainer)
        {
            return unityContainer
                .RegisterTypeAsSingleton<ISyncIssuesTrackingService, SyncIssuesTrackingService>()
                .RegisterTypeAsSingleton<ISyncIssueSolutionManager, SyncIssueSolutionManager>()
                .RegisterTypeAsSingleton<ISyncIssuesLogger, SyncIssuesLogger>()
                .RegisterTypeAsSingleton<IItemsSyncIssuesReporter, ItemsSyncIssuesReporter>();
        }

        /// <summary>
        /// Registers everything the web service clients need, in four runs: client configuration;
        /// request tracing, crypto algorithms, keys and request logging; one client per
        /// storage-side service; and the metadata, pod-auth and locator clients.
        /// DefaultServiceClientConfigurationManager uses the concrete-plus-mappings pattern, so
        /// IServiceClientConfigurationManager and IServiceClientConfigurator resolve through its
        /// single entry.
        /// </summary>
        private static IUnityContainer RegisterServiceClientTypes(IUnityContainer unityContainer)
        {
            // PodAuthServiceClientManager and LocatorServiceClientManager each serve two
            // interfaces: a closed generic IServiceClientFactory<T> for their client type and a
            // configurator interface. Each interface gets its own RegisterTypeAsSingleton call
            // rather than a shared concrete entry.
            return unityContainer
                .RegisterType<IServiceClientConfigurationManager, DefaultServiceClientConfigurationManager>()
                .RegisterType<IServiceClientConfigurator, DefaultServiceClientConfigurationManager>()
                .RegisterTypeAsSingleton<DefaultServiceClientConfigurationManager>()

                .RegisterTypeAsSingleton<IRequestTraceFileManager, LargeRequestTraceFileManager>()
                .RegisterTypeAsSingleton<IRequestTraceFileManagerSettingsProvider, RequestTraceFileManagerSettingsProvider>()
                .RegisterTypeAsSingleton<ICryptoAlgorithmsManager, CryptoAlgorithmsManager>()
                .RegisterTypeAsSingleton<IKeyManager, KeyManager>()
                .RegisterTypeAsSingleton<IRequestLogger, RequestLogger>()

                .RegisterTypeAsSingleton<IClientServiceClient, ClientServiceClient>()
                .RegisterTypeAsSingleton<IKmsServiceClient, KmsServiceClient>()
                .RegisterTypeAsSingleton<IContactServiceClient, ContactServiceClient>()
                .RegisterTypeAsSingleton<IDiagnosticServiceClient, DiagnosticServiceClient>()
                .RegisterTypeAsSingleton<IMessageBusClient, MessageBusClient>()
                .RegisterTypeAsSingleton<IStorageServiceClient, StorageServiceClient>()

                .RegisterTypeAsSingleton<IMetadataServiceClient, MetadataServiceClient>()
                .RegisterTypeAsSingleton<IServiceClientFactory<IPodAuthServiceClient>, PodAuthServiceClientManager>()
                .RegisterTypeAsSingleton<IPodAuthServiceClientConfigurator, PodAuthServiceClientManager>()
                .RegisterTypeAsSingleton<IServiceClientFactory<ILocatorServiceClient>, LocatorServiceClientManager>()
                .RegisterTypeAsSingleton<ILocatorServiceClientConfigurator, LocatorServiceClientManager>();
        }

        /// <summary>
        /// Registers the database-backed repositories and runs first in GetContainer.
        /// IDbConnectionFactory and IPersonalizationDbConfigurationProvider use plain RegisterType
        /// with no concrete entry in this file, so each resolve creates a new instance.
        /// </summary>
        private static IUnityContainer RegisterDbRepositoryTypes(IUnityContainer unityContainer)
        {
            // PersonalizationRepository uses the concrete-plus-mappings pattern, so
            // IPersonalizationRepositoryService and IPersonalizationRepository both resolve
            // through its single entry.
            return unityContainer
                .RegisterType<IDbConnectionFactory, DbConnectionFactory>()
                .RegisterTypeAsSingleton<ILocalConfigurationRepository, LocalConfigurationRepository>()
                .RegisterTypeAsSingleton<ISpoolFileInfoRepository, SpoolFileInfoRepository>()
                .RegisterTypeAsSingleton<IOrganizationRepository, OrganizationRepository>()
                .RegisterTypeAsSingleton<IPolicyRepository, PolicyRepository>()
                .RegisterTypeAsSingleton<IItemRepository, ItemRepository>()
                .RegisterType<IPersonalizationDbConfigurationProvider, PersonalizationDbConfigurationProvider>()
                .RegisterTypeAsSingleton<PersonalizationRepository>()
                .RegisterType<IPersonalizationRepositoryService, PersonalizationRepository>()
                .RegisterType<IPersonalizationRepository, PersonalizationRepository>();
        }

        /// <summary>
        /// Registers the four file-system services through RegisterTypeAsSingleton, immediately
        /// after the repositories.
        /// </summary>
        private static IUnityContainer RegisterFileSystemTypes(IUnityContainer unityContainer)
        {
            return unityContainer
                .RegisterTypeAsSingleton<IFileSystem, MonoFileSystem>()
                .RegisterTypeAsSingleton<IMappingApplicationDataManager, MacMappingApplicationDataManager>()
                .RegisterTypeAsSingleton<IFileNameGenerator, FileNameGenerator>()
                .RegisterTypeAsSingleton<ISpoolFolderLocator, SpoolFolderLocator>();
        }

        /// <summary>
        /// All three self-diagnostic types use plain RegisterType with no lifetime and no concrete
        /// entry. Unity's default therefore applies, and every resolve of ISelfDiagnosticService,
        /// the registry or the context factory creates a new object.
        /// </summary>
        private static IUnityContainer RegisterSelfDiagnosticTypes(IUnityContainer unityContainer)
        {
            return unityContainer
                .RegisterType<ISelfDiagnosticKnownIssueRegistry, SyncEngineKnownIssueRegistry>()
                .RegisterType<ISelfDiagnosticContextFactory, SyncEngineSelfDiagnosticContextFactory>()
                .RegisterType<ISelfDiagnosticService, SelfDiagnosticService>();
        }

        /// <summary>
        /// Registers the eight sync engine services through RegisterTypeAsSingleton.
        /// ISyncTaskScheduler maps to SyncTaskScheduler here, a separate registration from
        /// ITaskScheduler, which maps to TaskScheduler in GetContainer.
        /// </summary>
        private static IUnityContainer RegisterSyncEngineTypes(IUnityContainer unityContainer)
        {
            return unityContainer
                .RegisterTypeAsSingleton<ISyncEngine, SyncEngine>()
                .RegisterTypeAsSingleton<ISyncEngineContextFactory, SyncEngineContextFactory>()
                .RegisterTypeAsSingleton<ISyncTaskScheduler, SyncTaskScheduler>()
                .RegisterTypeAsSingleton<ISyncEngineRuleProvider, SyncEngineRuleProvider>()
                .RegisterTypeAsSingleton<IFileTransferHistoryManager, FileTransferHistoryManager>()
                .RegisterTypeAsSingleton<ISpoolTransferManager, SpoolTransferManager>()
                .RegisterTypeAsSingleton<ISyncEngineDownloadManager, SyncEngineDownloadManager>()
                .RegisterTypeAsSingleton<ISyncEngineUploadManager, SyncEngineUploadManager>();
        }
    }
}
