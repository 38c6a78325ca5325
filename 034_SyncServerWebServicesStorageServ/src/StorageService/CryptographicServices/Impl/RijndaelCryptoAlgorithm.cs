/*
 * Supplies the version "1" cipher: size arithmetic for encrypted files, parsing of saved transfer
 * state, and preparation of a RijndaelCryptoTransform paired with the server key info.
 * GetCryptoTransform fetches the key by ID. When a saved state string is given, it rebuilds that
 * state with the key's material and rejects the state if its stored key ID differs from the
 * requested one.
 */
using Sync.Common.Contracts;
using Sync.Server.WebServices.StorageService.Client.KmsService;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices.Impl
{
    /// <summary>
    /// Represents Rijndael cryptographic algorithm implementation.
    /// </summary>
    public class RijndaelCryptoAlgorithm : ICryptoAlgorithm
    {
        /// <summary>
        /// Block size must be 16 or can throw crypto exception.
        /// </summary>
        private const long BlockSize = 16;

        /// <summary>
        /// Key manager object.
        /// </summary>
        private readonly IKeyManager keyManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="RijndaelCryptoAlgorithm"/> class.
        /// </summary>
        /// <param name="keyManager">Key manager.</param>
        public RijndaelCryptoAlgorithm(IKeyManager keyManager)
        {
            Guard.NotNull(keyManager, "keyManager");
            this.keyManager = keyManager;
        }

        /// <inheritdoc />
        public string Version
        {
            get { return "1"; }
        }

        /// <inheritdoc />
        public long FirstFixedBlockSize
        {
            get { return 8; }
        }

        /// <inheritdoc />
        public long EncryptedFileOffset
        {
            // Equals the 16-byte header RijndaelCryptoTransform writes, made of 8 ASCII marker
            // bytes and 8 salt bytes.
            get { return BlockSize; }
        }

        /// <inheritdoc />
        public long GetEncryptedDataSize(long decrypted)
        {
            Guard.Requires(decrypted >= 0, "decrypted");
            // Adds PKCS7 padding up to the next 16-byte boundary, plus the 16-byte header. For 20
            // bytes: 20 + (16 - 4) + 16 = 48. A full 16-byte pad is added when the size is already
            // aligned: 32 gives 32 + 16 + 16 = 64, and 0 gives 32.
            return decrypted + (BlockSize - decrypted % BlockSize) + BlockSize;
        }

        /// <inheritdoc />
        public EncryptedFileTransferState GetTransferState(string source)
        {
            Guard.NotNullOrEmpty(source, "source");
            return new RijndaelEncryptedFileTransferState(source);
        }

        /// <inheritdoc />
        public PreparedCryptoTransform GetCryptoTransform(string keyID, string state)
        {
            Guard.NotNullOrEmpty(keyID, "keyID");
            var keyInfo = this.keyManager.GetKeyByID(keyID);
            IFileCryptoTransform transform = new RijndaelCryptoTransform();
            if (!string.IsNullOrEmpty(state))
            {
                // The string supplies the salt, IV, offset and key ID. Setting KeyMaterial
                // afterwards derives the key from material and salt but keeps the IV parsed from
                // the string, so the cipher chain continues where it stopped.
                var stateObject = new RijndaelEncryptedFileTransferState(state, keyInfo.KeyMaterial);

                var prepareCryptoTransform = new PreparedCryptoTransform(transform, keyInfo, stateObject);
                // TransformState is stateObject, so this compares the key ID saved in the state
                // string.
                if (prepareCryptoTransform.TransformState.KeyID != keyID)
                {
                    // Can happen when crypto keys are updated and old keys are removed.
                    throw new Common.Exceptions.StorageServiceException(
                        System.Net.HttpStatusCode.BadRequest,
                        Common.Exceptions.StorageServiceErrorCode.ObsoleteKey,
                        "Key id in spool file does not match the key id on server.");
                }

                return prepareCryptoTransform;
            }

            // With no state, TransformState stays null and only the key info is paired with the
            // transform.
            return new PreparedCryptoTransform(transform, keyInfo);
        }
    }
}
