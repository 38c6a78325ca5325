/*
 * Contract for getting key info, either the default key or a key by ID, and for resetting the
 * default key ID.
 */
namespace Sync.Server.WebServices.StorageService.Client.KmsService
{
    public interface IKeyManager
    {
        KmsKeyInfo GetDefaultKey();
        void ResetDefaultKeyID();
        KmsKeyInfo GetKeyByID(string id);
    }
}
