/*
 * Contract for fetching key info by ID, wrapped in a typed server response.
 */
using Sync.Server.WebServices.StorageService.Client.Common;

namespace Sync.Server.WebServices.StorageService.Client.KmsService
{
    public interface IKmsServiceClient
    {
        ServerResponse<KmsKeyInfo> GetKeyInfoByID(string id);
    }
}
