/*
 * Picks the cipher implementation for a key version, with the injected key manager resolving key
 * IDs to key records. GetCryptoAlgorithmByKeyID reads the key's Version and passes it to
 * GetCryptoAlgorithm. GetCryptoAlgorithmVersion first pulls the KeyID term out of a saved transfer
 * state string. Each returned algorithm shares this manager's key manager.
 */
using Sync.Common.Contracts;
using Sync.Server.WebServices.StorageService.Client.KmsService;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices.Impl
{
    /// <summary>
    /// Provides cryptographic algorithms.
    /// </summary>
    public class CryptoAlgorithmsManager : ICryptoAlgorithmsManager
    {
        /// <summary>
        /// Key manager object.
        /// </summary>
        private readonly IKeyManager keyManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoAlgorithmsManager"/> class.
        /// </summary>
        /// <param name="keyManager">Key manager.</param>
        public CryptoAlgorithmsManager(IKeyManager keyManager)
        {
            Guard.NotNull(keyManager, "keyManager");
            this.keyManager = keyManager;
        }

        /// <inheritdoc />
        public ICryptoAlgorithm GetCryptoAlgorithmByKeyID(string keyID)
        {
            var version = this.keyManager.GetKeyByID(keyID).Version;
            return GetCryptoAlgorithm(version);
        }

        /// <inheritdoc />
        public string GetCryptoAlgorithmVersion(string state)
        {
            Guard.NotNullOrEmpty(state, "state");
            // The state string is split on ';' into terms and on ':' into name and value; a
            // missing KeyID term or a term with no ':' throws here.
            var keyID = EncryptedFileTransferState.GetCryptoKeyID(state);
            
            return this.keyManager.GetKeyByID(keyID).Version;
        }

        /// <inheritdoc />
        public ICryptoAlgorithm GetCryptoAlgorithm(string version)
        {
            if (version == "1")
            {
                return new RijndaelCryptoAlgorithm(this.keyManager);
            }

            // Any other version, including null, ends in NotSupportedException.
            throw new System.NotSupportedException(string.Format("Crypto method version {0} is not supported.", version));
        }
    }
}
