/*
 * Gathers the services that management-side Thrift handlers dispatch to, and registers each one
 * with the shared processor-provider base under its interface type. All the work happens in the
 * constructor. Every dependency is checked first and registered afterwards, so a missing service
 * fails construction before any registration is made. The sync-engine application service factory
 * goes straight to the base class. The login service is registered through a factory, not as an
 * instance.
 */
namespace Sync.Desktop.Mac.Impl
{
    using System;
    using System.Runtime.ExceptionServices;
    using global::Sync.Common.Contracts;
    using global::Sync.Desktop.Core.Application;
    using global::Sync.Desktop.Core.Common.Diagnostics;
    using global::Sync.Desktop.Core.Common.SyncIssues;
    using global::Sync.Desktop.Core.Configuration;
    using global::Sync.Desktop.Core.Engine;
    using global::Sync.Desktop.Core.Items.SyncIssues;
    using global::Sync.Desktop.Core.Policies;
    using global::Sync.Desktop.Core.Thrift.Server;
    using global::Sync.Desktop.Core.Thrift.Server.Impl;

    internal class MacManagementServiceHandlerProcessorsProvider : ThriftServiceHandlerProcessorProviderBase, IManagementServiceHandlerProcessorsProvider
    {
        /// <summary>
        /// Takes eleven service instances plus two factories. The base constructor receives the
        /// sync-engine factory before any of the checks below run.
        /// </summary>
        public MacManagementServiceHandlerProcessorsProvider(                                             
                                                               IApplicationShutdownManager applicationShutdownManager,
                                                               IUnlinkerWithLocalDataRemoval unlinker,
                                                               IConfigurationManager configurationManager,
                                                               IAsyncDiagnosticReportCreator asyncDiagnosticReportCreator,
                                                               ISyncIssuesLogger syncIssuesLogger,
                                                               ISyncIssuesTrackingService syncIssuesTrackingService,
                                                               IItemsSyncIssuesReporter itemsSyncIssuesReporter,
                                                               IClientInfoProvider clientInfoProvider,
                                                               IClientUpdateInfoReporter clientUpdateInfoReporter,
                                                               IUnifiedLoginSettingsProvider unifiedLoginSettingsProvider,
                                                               IPolicyManager policyManager,
                                                               Func<IApplicationLoginService> applicationLoginServiceFactory,
                                                               Func<ISyncEngineApplicationService> syncEnginApplicationServiceFactory)

            : base(syncEnginApplicationServiceFactory)
        {
            // Each Guard call rejects a null and names the parameter. The sync-engine factory is
            // not among these checks; only the base constructor receives it.
            Guard.NotNull(applicationShutdownManager, "applicationShutdownManager");
            Guard.NotNull(unlinker, "unlinker");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(asyncDiagnosticReportCreator, "asyncDiagnosticReportCreator");
            Guard.NotNull(syncIssuesLogger, "syncIssuesLogger");
            Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");
            Guard.NotNull(itemsSyncIssuesReporter, "itemsSyncIssuesReporter");
            Guard.NotNull(clientInfoProvider, "clientInfoProvider");
            Guard.NotNull(clientUpdateInfoReporter, "clientUpdateInfoReporter");
            Guard.NotNull(unifiedLoginSettingsProvider, "unifiedLoginSettingsProvider");
            Guard.NotNull(policyManager, "policyManager");
            Guard.NotNull(applicationLoginServiceFactory, "applicationLoginServiceFactory");

            // Each call names the service's interface explicitly as the type argument. Eleven
            // ready instances are registered this way, in the same order as the constructor
            // parameters.
            this.RegisterProcessor<IApplicationShutdownManager>(applicationShutdownManager);
            this.RegisterProcessor<IUnlinkerWithLocalDataRemoval>(unlinker);
            this.RegisterProcessor<IConfigurationManager>(configurationManager);
            this.RegisterProcessor<IAsyncDiagnosticReportCreator>(asyncDiagnosticReportCreator);
            this.RegisterProcessor<ISyncIssuesLogger>(syncIssuesLogger);
            this.RegisterProcessor<ISyncIssuesTrackingService>(syncIssuesTrackingService);
            this.RegisterProcessor<IItemsSyncIssuesReporter>(itemsSyncIssuesReporter);
            this.RegisterProcessor<IClientInfoProvider>(clientInfoProvider);
            this.RegisterProcessor<IClientUpdateInfoReporter>(clientUpdateInfoReporter);
            this.RegisterProcessor<IUnifiedLoginSettingsProvider>(unifiedLoginSettingsProvider);
            // Last of the instance registrations. The policy manager and the configuration manager
            // are also registered by the sync-side provider, which keeps its own set.
            this.RegisterProcessor<IPolicyManager>(policyManager);
            // Unlike the services above, the login service goes through the non-generic overload
            // with an explicit Type and a factory. As a result, no login service instance has to
            // exist when this constructor runs.
            this.RegisterProcessorFactory(typeof(IApplicationLoginService), applicationLoginServiceFactory);
        }
    }
}
