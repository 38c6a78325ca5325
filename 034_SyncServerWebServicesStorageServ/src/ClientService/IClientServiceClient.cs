using Sync.Common.Entities;

namespace Sync.Server.WebServices.StorageService.Client.ClientService
{
    public enum ClientStatus
    {
        Ok,
        WipeRequested
    }

    public interface IClientServiceClient
    {
        /// <summary>
        /// Gets the client status.
        /// </summary>
        /// <exception cref="ServiceException"></exception>
        ClientStatus GetClientStatus();

        /// <summary>
        /// Updates client info.
        /// </summary>
        /// <exception cref="ServiceException"></exception>
        void UpdateClient(Sync.Common.Entities.Client client);
    }
}
