using Sync.Common.Contracts;
using Sync.Server.WebServices.StorageService.Client.KmsService;
using Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices;

namespace Sync.Server.WebServices.StorageService.Client.StorageService
{
    /// <summary>
    /// Contains a crypto transform together with the server key info and an optional transfer state.
    /// </summary>
    public class PreparedCryptoTransform
    {
        public PreparedCryptoTransform(IFileCryptoTransform transform, KmsKeyInfo keyInfo, EncryptedFileTransferState state)
            : this(transform, keyInfo)
        {
            Guard.NotNull(state, "state");
            this.TransformState = state;
        }

        public PreparedCryptoTransform(IFileCryptoTransform transform, KmsKeyInfo keyInfo)
        {
            Guard.NotNull(transform, "transform");
            Guard.NotNull(keyInfo, "keyInfo");

            this.Transform = transform;
            this.ServerKeyInfo = keyInfo;
        }

        /// <summary>
        /// Gets the crypto transform.
        /// </summary>
        public IFileCryptoTransform Transform { get; private set; }

        /// <summary>
        /// Gets server key info.
        /// </summary>
        public KmsKeyInfo ServerKeyInfo { get; private set; }

        /// <summary>
        /// Gets current transform state used for resuming interrupted downloads.
        /// </summary>
        public EncryptedFileTransferState TransformState { get; private set; }
    }
}
