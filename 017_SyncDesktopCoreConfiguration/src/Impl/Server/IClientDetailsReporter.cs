using Sync.Common.Entities;
using Sync.Common.ServiceClients.Metadata;

namespace Sync.Desktop.Core.Configuration.Impl.Server
{
    /// <summary>
    /// This interface allows for the reporting of client details to the metadata service.
    /// </summary>
    public interface IClientDetailsReporter
    {
        void SetClientCategory(ClientCategory clientCategory);
        void ReportClientDetails(IMetadataServiceClient metadataServiceClient, Client clientInfo, bool isFirstRun);
    }

}
