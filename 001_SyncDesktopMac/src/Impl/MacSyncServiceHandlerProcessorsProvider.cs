/*
 * Gathers the services that sync-side Thrift handlers dispatch to. As in the management provider,
 * all the work happens in the constructor. Seventeen service instances are null-checked and then
 * registered one by one with the processor-provider base, each under its interface type. The
 * sync-engine application service factory is handed to the base constructor. The configuration and
 * policy managers are also registered by the management provider, so each provider holds its own
 * registration of them.
 */
namespace Sync.Desktop.Mac.Impl
{
    using System;
    using global::Sync.Common.Contracts;
    using global::Sync.Desktop.Core.Application;
    using global::Sync.Desktop.Core.Application.Shell;
    using global::Sync.Desktop.Core.Common.IO;
    using global::Sync.Desktop.Core.Configuration;
    using global::Sync.Desktop.Core.Diagnostics;
    using global::Sync.Desktop.Core.Engine;
    using global::Sync.Desktop.Core.Indexer;
    using global::Sync.Desktop.Core.Items;
    using global::Sync.Desktop.Core.Items.Impl.Services;
    using global::Sync.Desktop.Core.Policies;
    using global::Sync.Desktop.Core.Storage;
    using global::Sync.Desktop.Core.Thrift.Server;
    using global::Sync.Desktop.Core.Thrift.Server.Impl;

    internal class MacSyncServiceHandlerProcessorsProvider : ThriftServiceHandlerProcessorProviderBase, ISyncServiceHandlerProcessorsProvider
    {
        /// <summary>
        /// The base constructor runs with the sync-engine factory before these parameters are
        /// checked. A null among the other seventeen makes construction throw before any
        /// registration here is made.
        /// </summary>
        public MacSyncServiceHandlerProcessorsProvider(                                            
                                                       IConfigurationManager configurationManager,
                                                       IShellManager shellManager,
                                                       ISharingManager sharingManager,
                                                       IWeblinksService weblinkService,
                                                       IItemManager itemManager,
                                                       IPolicyManager policyManager,
                                                       IFileManager fileManager,                                              
                                                       IRemapService remapService,
                                                       ISyncEngine syncEngine,
                                                       IFileTransferManager fileTransferManager,
                                                       IFileSystem fileSystem,
                                                       ITopLevelFolderResolver topLevelFodlerResolver,
                                                       IMappingValidator mappingValidator,
                                                       IClientFileInfoManager clientFileInfoManager,
                                                       IFileVersionsProvider fileVersionsProvider,
                                                       IMailAttachmentManager mailAttachmentManager,
                                                       ITopLevelFoldersWrappersProvider topLevelFoldersWrappersProvider,
                                                       Func<ISyncEngineApplicationService> syncEnginApplicationServiceFactory)

            : base(syncEnginApplicationServiceFactory)
        {
            // Checks run in parameter order, so when several dependencies are null, the reported
            // parameter is the earliest one in the list.
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(shellManager, "shellManager");
            Guard.NotNull(sharingManager, "sharingManager");
            Guard.NotNull(weblinkService, "weblinkService");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(policyManager, "policyManager");
            Guard.NotNull(fileManager, "fileManager");
            Guard.NotNull(remapService, "remapService");
            Guard.NotNull(syncEngine, "syncEngine");
            Guard.NotNull(fileTransferManager, "fileTransferManager");
            Guard.NotNull(fileSystem, "fileSystem");                       
            Guard.NotNull(topLevelFodlerResolver, "topLevelFodlerResolver");
            Guard.NotNull(mappingValidator, "mappingValidator");
            Guard.NotNull(clientFileInfoManager, "clientFileInfoManager");
            Guard.NotNull(fileVersionsProvider, "fileVersionsProvider");
            Guard.NotNull(mailAttachmentManager, "mailAttachmentManager");
            Guard.NotNull(topLevelFoldersWrappersProvider, "topLevelFoldersWrappersProvider");
                        
            // Every registration here is a ready instance. Unlike the management provider, no
            // service is registered through a factory.
            this.RegisterProcessor<IConfigurationManager>(configurationManager);
            this.RegisterProcessor<IShellManager>(shellManager);
            this.RegisterProcessor<ISharingManager>(sharingManager);
            this.RegisterProcessor<IWeblinksService>(weblinkService);
            this.RegisterProcessor<IItemManager>(itemManager);
            this.RegisterProcessor<IPolicyManager>(policyManager);
            this.RegisterProcessor<IFileManager>(fileManager);            
            this.RegisterProcessor<IRemapService>(remapService);
            this.RegisterProcessor<ISyncEngine>(syncEngine);
            this.RegisterProcessor<IFileTransferManager>(fileTransferManager);
            // The file system contract is registered like any other service, under IFileSystem,
            // whatever concrete class was passed in.
            this.RegisterProcessor<IFileSystem>(fileSystem);
            this.RegisterProcessor<ITopLevelFolderResolver>(topLevelFodlerResolver);
            this.RegisterProcessor<IMappingValidator>(mappingValidator);
            this.RegisterProcessor<IClientFileInfoManager>(clientFileInfoManager);
            this.RegisterProcessor<IFileVersionsProvider>(fileVersionsProvider);
            this.RegisterProcessor<IMailAttachmentManager>(mailAttachmentManager);
            // Seventeen registrations, one for each checked parameter. Every constructor parameter
            // is registered here except the sync-engine factory.
            this.RegisterProcessor<ITopLevelFoldersWrappersProvider>(topLevelFoldersWrappersProvider);
        }
    }
}
