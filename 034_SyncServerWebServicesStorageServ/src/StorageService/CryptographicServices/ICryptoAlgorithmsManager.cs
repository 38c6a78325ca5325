/*
 * Chooses a crypto algorithm by version or by key ID, and reads the version out of a state string.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices
{
    public interface ICryptoAlgorithmsManager
    {
        ICryptoAlgorithm GetCryptoAlgorithm(string version);

        ICryptoAlgorithm GetCryptoAlgorithmByKeyID(string keyID);

        string GetCryptoAlgorithmVersion(string state);
    }
}
