/*
 * Contract for encrypting and decrypting between streams, with progress reported through
 * StateChanged. Each direction has two overloads. One starts from raw key material. The other
 * starts from a saved EncryptedFileTransferState, so the work can continue from an earlier point.
 * TransformState exposes the current state so it can be saved for that purpose.
 */
using System;
using System.IO;
using System.Threading;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices
{
    public interface IFileCryptoTransform
    {
        event EventHandler<CryptoFilePartProcessedArgs> StateChanged;

        EncryptedFileTransferState TransformState { get; }
        long BlockSize { get; }

        /// <summary>
        /// The key-material overload: containsFinalBlock says whether this input ends the data, and
        /// range picks the byte range wanted.
        /// </summary>
        void Decrypt(
            Stream encryptedStream,
            Stream decryptedStream,
            byte[] keyMaterial,
            bool containsFinalBlock,
            ByteRange range,
            CancellationToken cancellationToken);

        /// <summary>
        /// The resuming overload starts from initialState. The optional firstBlock defaults to
        /// false.
        /// </summary>
        void Decrypt(
            Stream encryptedStream,
            Stream decryptedStream,
            EncryptedFileTransferState initialState,
            bool containsFinalBlock,
            ByteRange range,
            CancellationToken cancellationToken,
            bool firstBlock = false);

        /// <summary>
        /// Only this overload has writeFixedHeaderPart, which decides whether the fixed leading
        /// part is written.
        /// </summary>
        void Encrypt(
            Stream decryptedStream,
            Stream encryptedStream,
            byte[] keyMaterial,
            bool writeFixedHeaderPart,
            bool containsFinalBlock,
            CancellationToken cancellationToken);

        /// <summary>
        /// The resuming encrypt takes outputStreamOffset instead of writeFixedHeaderPart.
        /// </summary>
        void Encrypt(
            Stream decryptedStream,
            Stream encryptedStream,
            EncryptedFileTransferState initialState,
            bool containsFinalBlock,
            long outputStreamOffset,
            CancellationToken cancellationToken);
    }
}
