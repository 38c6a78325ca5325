using System;

using Sync.Common.Contracts;
using Sync.Common.Entities.Events.FileSpace;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Configuration;
using Sync.Server.WebServices.StorageService.Client.StorageService;

namespace Sync.Desktop.Core.Storage.Impl
{
    /// <summary>
    /// Implements common base methods and properties for storage manager.
    /// </summary>
    public abstract class StorageBase : Service, IInternalStorageEventSource
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="StorageBase" /> class.
        /// </summary>
        /// <param name="configurationManager">The configuration manager.</param>
        /// <param name="storageServiceClient">The storage service client.</param>
        protected StorageBase(IConfigurationManager configurationManager, IStorageServiceClient storageServiceClient)
        {
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(storageServiceClient, "storageServiceClient");
            //
            ConfigurationManager = configurationManager;
            StorageServiceClient = storageServiceClient;
        }
        #endregion

        #region Propertis

        /// <summary>
        /// Gets the configuration manager.
        /// </summary>
        /// <value>
        /// The configuration manager.
        /// </value>
        protected IConfigurationManager ConfigurationManager { get; private set; }

        /// <summary>
        /// Gets the storage service client.
        /// </summary>
        /// <value>
        /// The storage service client.
        /// </value>
        protected IStorageServiceClient StorageServiceClient { get; private set; }

        #endregion

        #region IInternalStorageEventSource implementation

        /// <summary>
        /// Raised when this storage component processes a server side event.
        /// </summary>
        public event EventHandler<InternalStorageEventArgs> InternalStorageEvent;

        #endregion

        #region Methods
        /// <summary>
        /// Raises the internal storage event.
        /// </summary>
        /// <param name="storageEvent">The storage event.</param>
        /// <param name="fileSpacePath">The file space path.</param>
        protected void RaiseInternalStorageEvent(ServerFileSpaceEvent storageEvent, ServerPath fileSpacePath)
        {
            this.RaiseEvent(InternalStorageEvent, new InternalStorageEventArgs(storageEvent, fileSpacePath));
        }
        #endregion
    }
}
