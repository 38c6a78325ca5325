/*
 * Builds the dependency-injection container for the macOS tray application. It takes the container
 * from the base UnityContainerFactory and adds the Mac-specific and shared service registrations
 * on top, chaining each call on the container that is returned. Most services are registered as
 * singletons; the three Thrift service handlers and the two interface mappings onto
 * ClientFileInfoManager use plain RegisterType. Several implementations are registered under more
 * than one interface, such as MacApplicationService for the application, sync-engine and desktop
 * application services. AppDelegate resolves from the returned container at launch to build the
 * tray application, its updater and its diagnostics.
 */
using Microsoft.Practices.Unity;

using Sync.Common.Utils.SystemInfo;
using Sync.Desktop.Common.UI.ClientConfigurationAdapter;
using Sync.Desktop.Common.UI.CurrentUserInfoProvider;
using Sync.Desktop.Common.UI.Dialogs;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Application.Impl;
using Sync.Desktop.Core.Application.Shell;
using Sync.Desktop.Core.Application.Shell.Impl;
using Sync.Desktop.Core.Common.Diagnostics;
using Sync.Desktop.Core.Common.Unity;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Configuration.Impl;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Diagnostics;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;
using Sync.Desktop.Core.Common.MappingsValidation;
using Sync.Desktop.Core.Indexer.Local.Impl.Watchers;
using Sync.Desktop.Core.Notification;
using Sync.Desktop.Core.Notification.Impl;
using Sync.Desktop.Core.Storage;
using Sync.Desktop.Core.Storage.Impl;
using Sync.Desktop.Core.Thrift.Common;
using Sync.Desktop.Core.Thrift.Common.Notifications;
using Sync.Desktop.Core.Thrift.Server;
using Sync.Desktop.Core.Thrift.Server.Impl;
using Sync.Desktop.Core.Thrift.Server.Impl.Configuration;
using Sync.Desktop.Mac.Impl;
using Sync.Desktop.Mac.Utils;
using Sync.Desktop.Updater.Application.Core;
using Sync.Desktop.Updater.Application.Core.Impl;
using Sync.Desktop.Updater.Common;
using Sync.Desktop.Updater.Common.Impl;
using Sync.Desktop.Updater.Helpers.Setup;
using Sync.Desktop.Updater.Helpers.Setup.Impl;
using Sync.Desktop.Updater.Helpers.TrayApplication;
using Sync.Desktop.Updater.Helpers.TrayApplication.Impl;

using Sync.Desktop.Mac.Common;
using Sync.Desktop.Mac.Updater.Impl;
using Sync.Server.WebServices.StorageService.Client.MessageBus;
using Sync.Server.WebServices.Websocket;

namespace Sync.Desktop.Mac
{
    /// <summary>
    /// Extends the shared factory by overriding GetContainer, so one call gives callers both the
    /// common registrations and the macOS ones, with the macOS choices taking effect where both
    /// register the same interface.
    /// </summary>
    public class MacTrayApplicationUnityContainerFactory : UnityContainerFactory
    {
        /// <summary>
        /// Starts from base.GetContainer() and registers on that same container. Unity keeps the
        /// latest registration for a given type and name, so any mapping here for an interface the
        /// base also maps replaces the base one. Order inside this chain matters in the same way
        /// whenever one interface appears more than once.
        /// </summary>
        public override IUnityContainer GetContainer()
        {
            // The three RPC servers are keyed by their configuration type (TCP, named pipe, HTTP),
            // and each has a matching configuration provider and notification-manager interface.
            // RegisterTypeAsSingleton is called once per interface, so whether a type listed under
            // several interfaces becomes one shared instance depends on that extension. Handlers
            // registered with RegisterType get Unity's default transient lifetime, a new instance
            // for each resolve. ClientFileInfoManager is registered as a singleton by its concrete
            // type, and IClientFileInfoManager and IFileVersionsProvider are then mapped onto that
            // type, so both resolve through its registration.
            return base.GetContainer()
                .RegisterTypeAsSingleton<IMacApplicationShutdownManager, MacTrayApplicationShutdownManager>()
                .RegisterTypeAsSingleton<IApplicationShutdownManager, MacTrayApplicationShutdownManager>()
                .RegisterTypeAsSingleton<IApplicationSettingsManager, MacTrayApplicationSettingManager>()
				.RegisterTypeAsSingleton<IShellManager, ShellManager>()
				.RegisterTypeAsSingleton<IApplicationService, MacApplicationService>()
				.RegisterTypeAsSingleton<ISyncEngineApplicationService, MacApplicationService>()
				.RegisterTypeAsSingleton<IDesktopApplicationService, MacApplicationService>()
                .RegisterTypeAsSingleton<IRpcServer<TcpThriftServerConfiguration>, TcpThriftServer>()
                .RegisterTypeAsSingleton<IRpcServer<NamedPipeThriftServerConfiguration>, NamedPipeThriftServer>()
                .RegisterTypeAsSingleton<IRpcServer<HttpThriftServerConfiguration>, HttpThriftServer>()
                .RegisterTypeAsSingleton<IManagementServiceHandlerProcessorsProvider, MacManagementServiceHandlerProcessorsProvider>()
                .RegisterTypeAsSingleton<ISyncServiceHandlerProcessorsProvider, MacSyncServiceHandlerProcessorsProvider>()
                .RegisterTypeAsSingleton<IHttpThriftServerConfigurationProvider, HttpThriftServerConfigurationProvider>()
                .RegisterTypeAsSingleton<INamedPipeThriftServerConfigurationProvider, NamedPipeThriftServerConfigurationProvider>()
                .RegisterTypeAsSingleton<ITcpThriftServerConfigurationProvider, TcpThriftServerConfigurationProvider>()
                .RegisterTypeAsSingleton<IWatcherManager, MacWatcherManager>()
                .RegisterTypeAsSingleton<IFileSystemEntryFilter, MacFileSystemEntryFilter>()
                .RegisterTypeAsSingleton<IHealthReportingService, MacHealthReportigService>()
                .RegisterTypeAsSingleton<ISyncFolderManager, MacSyncFolderManager>()
                .RegisterTypeAsSingleton<IDialogManager, MacDialogManager>()
                .RegisterTypeAsSingleton<IUpdaterConfigurationManager, UpdaterConfigurationManager>()
                .RegisterTypeAsSingleton<IDeviceIDProvider, MacDeviceIDProvider>()
                .RegisterTypeAsSingleton<ISetupHelper, SetupHelper>()
                .RegisterTypeAsSingleton<IApplicationInfoProvider, MacApplicationInfoProvider>()
                .RegisterTypeAsSingleton<IUpdaterApplication, UpdaterApplication>()
                .RegisterTypeAsSingleton<IUpdateManager, UpdateManager>()
                .RegisterTypeAsSingleton<IUpdaterApplication, UpdaterApplication>()
                .RegisterTypeAsSingleton<IRunningUpdateManager, RunningUpdateManager>()
                .RegisterTypeAsSingleton<ISetupInfoProvider, SetupInfoProvider>()
                .RegisterTypeAsSingleton<IFileSystemHelper, MacFileSystemHelper>()
                .RegisterTypeAsSingleton<IUpdaterStateManager, UpdaterStateManager>()
                .RegisterTypeAsSingleton<IUpdaterStateRepository, UpdaterStateRepository>()
                .RegisterTypeAsSingleton<IClientUpdateInfoProvider, ClientUpdateInfoProvider>()
                .RegisterTypeAsSingleton<IUpdateManifestsRequestParamsProvider, UpdateManifestsRequestParamsProvider>()
                .RegisterTypeAsSingleton<ISetupRunner, MacSetupRunner>()
                .RegisterTypeAsSingleton<IUpdaterDeployer, MacUpdaterDeployer>()
                .RegisterTypeAsSingleton<IApplicationUpdateNotifier, ApplicationUpdateNotifier>()
                .RegisterTypeAsSingleton<IClientDetailsProvider, DefaultClientDetailsProvider>()
                .RegisterTypeAsSingleton<IDiagnosticService, MacTrayDiagnosticService>()
                .RegisterTypeAsSingleton<INotificationManager, NotificationManager>()
                .RegisterTypeAsSingleton<IInitialSyncFolderPathValidator, InitialSyncFolderPathValidator>()
                .RegisterTypeAsSingleton<IUnlinkerWithLocalDataRemoval, UnlinkerWithLocalDataRemoval>()
                .RegisterTypeAsSingleton<IFileSystem, MacFileSystem>()
                .RegisterType<ISyncServiceHandler, SyncServiceHandler>()
                .RegisterType<IManagementServiceHandler, ManagementServiceHandler>()
                .RegisterType<ITestingServiceHandler, TestingServiceHandler>()
                .RegisterTypeAsSingleton<IApplicationLoginService, ApplicationLoginService>()
                .RegisterTypeAsSingleton<ClientFileInfoManager>()
                .RegisterType<IClientFileInfoManager, ClientFileInfoManager>()
                .RegisterType<IFileVersionsProvider, ClientFileInfoManager>()
                .RegisterTypeAsSingleton<IHttpThriftServiceNotificationManager, MacThriftServiceNotificationManager>()
                .RegisterTypeAsSingleton<INamedPipeThriftServiceNotificationManager, MacThriftServiceNotificationManager>()
                .RegisterTypeAsSingleton<ITcpThriftServiceNotificationManager, MacThriftServiceNotificationManager>()
                .RegisterTypeAsSingleton<IClientConfigurationAdapter, TrayClientConfigurationAdapter>()
                .RegisterTypeAsSingleton<ICurrentUserInfoProvider, TrayCurrentUserInfoProvider>()
                .RegisterTypeAsSingleton<IViewControllerLocator, ViewControllerLocator>()
                .RegisterTypeAsSingleton<IWindowControllerLocator, WindowControllerLocator>()
                .RegisterTypeAsSingleton<ICookieRemovalService, MacCookieRemovalService>()
                .RegisterTypeAsSingleton<IWebSocketFactory, WebSocketFactory>()
                .RegisterTypeAsSingleton<ISyncFolderConfigurationCheckService, SyncFolderConfigurationCheckService>()
                .RegisterTypeAsSingleton<IWelcomeTourConfigurationFactory, WelcomeTourConfigurationFactory>();
        }
    }
}
