/*
 * Declares the two update service calls: fetching an update manifest for given client parameters
 * and fetching the latest installer as a stream.
 */
using Sync.Common.ServiceClients.Common;
using Sync.Desktop.Updater.Entities;
using System.IO;
using System.Threading.Tasks;

namespace Sync.Common.ServiceClients.Update
{
    public interface IUpdateServiceClient : IServiceClientInitializer<UpdateServiceClientConfiguration>
    {
        Task<UpdateManifest> GetUpdateManifest(UpdateManifestsRequestParams updateManifestsRequestParams);

        Task<Stream> GetLatestInstaller(UpdateInstallersRequestParams updateInstallersRequestParams);
    }
}
