/*
 * Adapts the shared desktop application service for the Mac build. It takes every dependency the
 * shared DesktopApplicationService needs and hands all of them, unchanged and in the same order,
 * to that base class. It then overrides one step: the choice of state that follows client
 * registration. No fields are kept here, and the transition machinery lives in the base class.
 * This type only decides which ApplicationState and ApplicationSubstate pair ExecuteTransition
 * receives once registration has finished.
 */
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Configuration.Impl.Server;
using Sync.Desktop.Core.Contacts;
using Sync.Desktop.Core.Contacts.Repository;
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
using Sync.Desktop.Core.Thrift.Common.Notifications;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
using Sync.Desktop.Core.Application.Shell;
using Sync.Desktop.Core.Application.Impl;
using Sync.Desktop.Core.Configuration.Impl.Local;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Common.ServiceClients.Locator;
using Sync.Common.ServiceClients.Metadata;
using Sync.Common.ServiceClients.PodAuth;

namespace Sync.Desktop.Mac.Impl
{
    /// <summary>
    /// Adds no members besides the constructor and the AfterClientRegistered override, so every
    /// other behaviour of the service comes from DesktopApplicationService.
    /// </summary>
    public class MacApplicationService : DesktopApplicationService, IDesktopApplicationService
    {
        /// <summary>
        /// Pure pass-through constructor: each parameter is forwarded by position to the base
        /// constructor, so adding, removing or reordering a dependency needs the same change in
        /// both lists. Nearly every parameter has its own interface type, so a swapped argument
        /// usually fails to compile. The three IRpcServer parameters differ only by their generic
        /// configuration type. The three notification manager parameters are separate interfaces,
        /// even though MacThriftServiceNotificationManager in this program implements all three.
        /// </summary>
        public MacApplicationService(ITimeService timeService,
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
            IShellManager shellManager,
            IShareIconManager shareIconManager,
            IRpcServer<Desktop.Core.Thrift.Common.TcpThriftServerConfiguration> tcpServer,
            IRpcServer<Desktop.Core.Thrift.Common.NamedPipeThriftServerConfiguration> namedPipeServer,
            IRpcServer<Desktop.Core.Thrift.Common.HttpThriftServerConfiguration> httpServer,
            IWatcherManager watcherManager,
            ILocalIndexer localIndexer,
            IServerIndexer serverIndexer,
            ISpoolManager spoolManager,
            ISyncEngine syncEngine,
            IDiagnosticService diagnosticService,
            IApplicationSettingsManager applicationSettingsManager,
            IApplicationShutdownManager applicationShutdownManager,
            IWipeService wipeService,
            Sync.Desktop.Core.Application.IWiper wiper,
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
            ISelfDiagnosticService selfDiagnosticService) :

            base(timeService, fileSystem, taskScheduler, configurationManager, serviceConfigurationLoader, userConfigurationLoader,
                clientInfoManager, authenticationManager, authTokenManager, fileManager, fileTransferManager, sharingManager, itemManager,
                shellManager, shareIconManager, tcpServer, namedPipeServer, httpServer, watcherManager, localIndexer, serverIndexer,
                spoolManager, syncEngine, diagnosticService, applicationSettingsManager, applicationShutdownManager, wipeService, wiper, webCommandManager, serviceClientConfigurator,
                serviceClientConfigurationManager, locatorServiceClientConfigurator,  podAuthServiceClientConfigurator,  metadataServiceClient, unlinkManager, remapService, 
                syncFolderManager, spoolfileInfoRepository, itemRepository, policyRepository, organizationRepository, 
                localConfigurationRepository, personalizationRepositoryService, syncFolderConfigurationCheckService, applicationStatusLoggingService, clientDetailsProvider, messageBusConnectorService, notificationManager, organizationManager, policyManager, policyReporter, tcpThriftServiceNotificationManager, namedPipeThriftServiceNotificationManager, httpThriftServiceNotificationManager, mappedFolderLocker, mappingApplicationDataManager, syncIssuesTrackingService, itemsSyncIssuesReporter, clientDetailsReporter, watcherEventAggregator, clientUpdateInfoReporter, selfDiagnosticService)
        {
        }

        /// <summary>
        /// Picks the next state once the client is registered, based on two inherited flags. A
        /// client category that was set explicitly sends the application through setup, and so do
        /// setup actions that have not been completed. Only a registered client with completed
        /// setup and no explicit category goes straight to the active state.
        /// </summary>
        protected override void AfterClientRegistered()
        {
            // Worked cases: ClientCategoryWasSetExplicitly true with SetupActionsCompleted true
            // still goes to Setup; false with false goes to Setup; false with true is the only
            // combination that reaches the Active branch below.
            if (ClientCategoryWasSetExplicitly || !SetupActionsCompleted)
            {
                // The early return keeps the Active transition below from also running after the
                // Setup transition.
                ExecuteTransition(ApplicationState.Setup, ApplicationSubstate.PreparingUserIndex);
                return;
            }

            // Enters Active with the RestoringSavedConfiguration substate instead of the
            // PreparingUserIndex substate used on the setup path.
            ExecuteTransition(ApplicationState.Active, ApplicationSubstate.RestoringSavedConfiguration);
        }
    }
}
