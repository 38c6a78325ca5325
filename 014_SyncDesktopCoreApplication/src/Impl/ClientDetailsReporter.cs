/*
 * Reports this client to the metadata service. On the first run the client is registered with a
 * category; on later runs its details are updated instead. If the service no longer knows the
 * client, the error is logged and the client is registered again. The category comes from
 * SetClientCategory when that has been called, otherwise from the application settings.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.ServiceClients.Common.Exceptions;
using Sync.Common.ServiceClients.Metadata;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Configuration.Impl.Server;

using NLog;

using NLogLogger = NLog.Logger;

namespace Sync.Desktop.Core.Application.Impl
{
    public class ClientDetailsReporter : IClientDetailsReporter
    {
        private static readonly NLogLogger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly IApplicationSettingsManager applicationSettingsManager;

        /// <summary>
        /// Null until SetClientCategory is called; once set, it takes precedence over the settings
        /// value for every later registration.
        /// </summary>
        private ClientCategory? innerClientCategory;

        public ClientDetailsReporter(IApplicationSettingsManager applicationSettingsManager)
        {
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");

            this.applicationSettingsManager = applicationSettingsManager;
        }

        public void SetClientCategory(ClientCategory clientCategory)
        {
            this.innerClientCategory = clientCategory;
        }

        public void ReportClientDetails(IMetadataServiceClient metadataServiceClient, Client clientInfo, bool isFirstRun)
        {
            if (isFirstRun)
            {
                metadataServiceClient.RegisterClientAsync(clientInfo.CopyWithClientCategory(this.GetClientCategory())).Await();
            }
            else
            {
                try
                {
                    // Updates send clientInfo as given, without applying the category.
                    metadataServiceClient.UpdateClientAsync(clientInfo).Await();
                }
                catch (NotFoundException ex)
                {
                    // A NotFoundException from the update means the registration is gone, so the
                    // client is registered again with its category; other exceptions propagate.
                    Logger.ErrorException(ex, $"Client registration '{clientInfo.ID}' ({clientInfo.Type}|{clientInfo.Version}) not found.");
                    metadataServiceClient.RegisterClientAsync(clientInfo.CopyWithClientCategory(this.GetClientCategory())).Await();
                }
            }
        }

        private ClientCategory GetClientCategory()
        {
            if (this.innerClientCategory != null)
            {
                return this.innerClientCategory.Value;
            }

            return this.applicationSettingsManager.GetSettings().ClientCategory;
        }
    }
}
