namespace Sync.Common.Utils.Cryptography
{
    /// <summary>
    ///     Component providing random key generation functionalities.
    /// </summary>
    public interface IRandomKeyGenerator
    {
        string GenerateUrlSafeBase64EncodedKey(int length = 16);
    }
}
