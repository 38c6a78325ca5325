/*
 * Contract for one versioned encryption scheme. It provides size arithmetic, derives a transfer
 * state from a string, and builds a prepared transform from a key ID and a state.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices
{
    public interface ICryptoAlgorithm
    {
        string Version { get; }
        long FirstFixedBlockSize { get; }
        long EncryptedFileOffset { get; }

        long GetEncryptedDataSize(long decrypted);

        EncryptedFileTransferState GetTransferState(string source);

        PreparedCryptoTransform GetCryptoTransform(string keyID, string state);
    }
}
