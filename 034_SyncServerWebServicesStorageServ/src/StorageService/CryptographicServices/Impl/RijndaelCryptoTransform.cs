using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Sync.Common.Contracts;
using Sync.Common.Utils.Cryptography;
using Sync.Common.Utils.Extensions;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices.Impl
{
    /// <summary>
    /// Represents byte buffer ecryption method.
    /// </summary>
    public class RijndaelCryptoTransform : IFileCryptoTransform
    {
        /// <summary>
        /// The length of the salt.
        /// </summary>
        private const short SaltLength = 8;

        /// <summary>
        /// String part of encrypted part.
        /// </summary>
        private const string Salted = "Salted__";

        /// <summary>
        /// Block size for encrypting requests.
        /// </summary>
        private const int InnerBlockSize = 16384;

        /// <summary>
        /// Length of the salted file header in bytes.
        /// </summary>
        private readonly short headerLength = (short)(Salted.Length + SaltLength);

        /// <summary>
        /// Initial vector size in bytes.
        /// </summary>
        private const int InitialVectorSize = 16;

        /// <summary>
        /// Represents encryption method that will be raised after each part encrypted.
        /// </summary>
        public event EventHandler<CryptoFilePartProcessedArgs> StateChanged;

        /// <summary>
        /// Gets block size inside buffer that will be encrypted at once.
        /// </summary>
        public long BlockSize
        {
            get { return InnerBlockSize; }
        }

        /// <summary>
        /// Gets or sets the transform state.
        /// </summary>
        /// <value>
        /// The state of the transform.
        /// </value>
        public EncryptedFileTransferState TransformState { get; private set; }

        /// <summary>
        /// Create a first bytes for file. The bytes are a file header.
        /// </summary>
        /// <returns>Array with first bytes</returns>
        public byte[] CreateFirstBytesForFile()
        {
            return Encoding.ASCII.GetBytes(Salted).ConcatByteArrays(ByteArrayHelper.PrepareSalt(SaltLength));
        }

        /// <summary>
        /// Decrypts encrypted file.
        /// </summary>
        /// <param name="encryptedStream">Encrypted stream.</param>
        /// <param name="decryptedStream">Decrypted stream.</param>
        /// <param name="keyMaterial">Encryption key material.</param>
        /// <param name="containsFinalBlock">Indicates whether processed buffer is a last part of a file.</param>
        /// <param name="range">The byte range of the transfer.</param>
        /// <param name="cancellationToken">Token for cancellation operation.</param>
        public void Decrypt(Stream encryptedStream, Stream decryptedStream, byte[] keyMaterial, bool containsFinalBlock, ByteRange range, CancellationToken cancellationToken)
        {
            Guard.NotNull(encryptedStream, "encryptedStream");
            Guard.NotNull(decryptedStream, "decryptedStream");
            Guard.NotNull(keyMaterial, "keyMaterial");
            Guard.NotNull(range, "range");

            var firstBytes = encryptedStream.ReadSpecificNumberOfBytes(Salted.Length + SaltLength);

            byte[] salt;
            if (!this.TryGetSaltFromHeader(firstBytes, out salt))
            {
                throw new FormatException("File format is invalid. Salt is not present.");
            }

            this.Decrypt(encryptedStream, decryptedStream, new RijndaelEncryptedFileTransferState(keyMaterial, salt, this.headerLength), containsFinalBlock, range, cancellationToken, true);
        }

        /// <summary>
        /// Updates the state of the crypto transform and decrypts encrypted file.
        /// </summary>
        /// <param name="encryptedStream">The encrypted stream.</param>
        /// <param name="decryptedStream">The decrypted stream.</param>
        /// <param name="initialState">Current state of transform.</param>
        /// <param name="containsFinalBlock">Indicates whether processed buffer is a last part of a file.</param>
        /// <param name="range">The byte range of the transfer.</param>
        /// <param name="cancellationToken">Token for cancellation operation.</param>
        /// <param name="firstBlock">Indicates whether the salted header has already been read from the stream.</param>
        public void Decrypt(Stream encryptedStream, Stream decryptedStream, EncryptedFileTransferState initialState, bool containsFinalBlock, ByteRange range, CancellationToken cancellationToken, bool firstBlock = false)
        {
            Guard.NotNull(encryptedStream, "encryptedStream");
            Guard.NotNull(decryptedStream, "decryptedStream");
            Guard.NotNull(initialState, "initialState");
            Guard.NotNull(range, "range");

            var state = initialState as RijndaelEncryptedFileTransferState;
            if (state == null)
            {
                throw new NotSupportedException("Method supports only RijndaelEncryptedFileTransferState type");
            }

            this.TransformState = state;

            CryptoTranformSettings cryptoParameters = state.CryptoTranformSettingsState;
            if (cryptoParameters == null || state.Salt == null || state.KeyMaterial == null)
            {
                throw new ArgumentNullException("initialState");
            }

            long bytesDecrypted = 0;
            long totalBytesRead = firstBlock ? this.headerLength : 0;

            while (range != null && totalBytesRead < range.ByteCount)
            {
                long chunkSize = range.ByteCount - totalBytesRead > InnerBlockSize ? InnerBlockSize : range.ByteCount - totalBytesRead;
                var buffer = encryptedStream.ReadSpecificNumberOfBytes(chunkSize);
                byte[] decryptedBuffer = this.DecryptByteArray(buffer, cryptoParameters, containsFinalBlock && totalBytesRead + chunkSize == range.ByteCount);
                decryptedStream.Write(decryptedBuffer, 0, decryptedBuffer.Length);
                bytesDecrypted += decryptedBuffer.Length;

                byte[] iv = new byte[InitialVectorSize];
                Buffer.BlockCopy(buffer, buffer.Length - InitialVectorSize, iv, 0, InitialVectorSize);
                cryptoParameters.InitialVector = iv;
                state.Offset += chunkSize;
                this.OnStateChanged(state, range.ByteCount, chunkSize, bytesDecrypted);

                totalBytesRead += chunkSize;
                decryptedStream.Flush();

                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Initiate encryption.
        /// </summary>
        /// <param name="decryptedStream">Decrypted stream.</param>
        /// <param name="encryptedStream">Encrypted stream.</param>
        /// <param name="keyMaterial">Encryption key material.</param>
        /// <param name="writeFixedHeaderPart">Indicates whether OpenSSL salted header needs to be written to output stream.</param>
        /// <param name="containsFinalBlock">Indicates whether processed buffer is a last part of a file.</param>
        /// <param name="cancellationToken">Token for cancellation operation.</param>
        public void Encrypt(Stream decryptedStream, Stream encryptedStream, byte[] keyMaterial, bool writeFixedHeaderPart, bool containsFinalBlock, CancellationToken cancellationToken)
        {
            Guard.NotNull(encryptedStream, "encryptedStream");
            Guard.NotNull(decryptedStream, "decryptedStream");
            Guard.NotNull(keyMaterial, "keyMaterial");

            var salt = ByteArrayHelper.PrepareSalt(SaltLength);

            var headerBytes = writeFixedHeaderPart
                                  ? Encoding.ASCII.GetBytes(Salted).ConcatByteArrays(salt)
                                  : salt;
            encryptedStream.Write(headerBytes, 0, headerBytes.Length);

            EncryptedFileTransferState initalState = new RijndaelEncryptedFileTransferState(keyMaterial, salt, 0);
            Encrypt(decryptedStream, encryptedStream, initalState, containsFinalBlock, 0, cancellationToken);
        }

        /// <summary>
        /// Updates the state of the crypto transform and encrypts the file.
        /// </summary>
        /// <param name="decryptedStream">The decrypted stream.</param>
        /// <param name="encryptedStream">The encrypted stream.</param>
        /// <param name="initialState">The initial state.</param>
        /// <param name="containsFinalBlock">Indicates whether processed buffer is a last part of a file.</param>
        /// <param name="outputStreamOffset">Number of encrypted bytes to skip before writing to the output stream.</param>
        /// <param name="cancellationToken">Token for cancellation operation.</param>
        public void Encrypt(Stream decryptedStream, Stream encryptedStream, EncryptedFileTransferState initialState, bool containsFinalBlock, long outputStreamOffset, CancellationToken cancellationToken)
        {
            Guard.NotNull(encryptedStream, "encryptedStream");
            Guard.NotNull(decryptedStream, "decryptedStream");
            Guard.NotNull(initialState, "initialState");

            var state = initialState as RijndaelEncryptedFileTransferState;
            if (state == null)
            {
                throw new NotSupportedException("Method supports only RijndaelEncryptedFileTransferState type");
            }

            var remainingInputStreamLength = decryptedStream.Length - decryptedStream.Position;
            var totalOutputStreamLength = remainingInputStreamLength + (16 - remainingInputStreamLength % 16);
            long bytesEncrypted = 0;

            this.TransformState = state;

            CryptoTranformSettings cryptoParameters = state.CryptoTranformSettingsState;
            if (decryptedStream.Length == 0)
            {
                // In case we want to have a file which is zero length (to emulate available emptiness), we need to do it this way because otherwise we would not be producing any output for the file at all
                // The result is a nonzero-length file, but that is fine
                var encryptedByteArray = this.EncryptByteArray(new byte[] { }, cryptoParameters, containsFinalBlock && !(decryptedStream.Position < decryptedStream.Length));
                encryptedStream.Write(encryptedByteArray, 0, encryptedByteArray.Length);
                return;
            }

            int outputBytesToSkip = (int)outputStreamOffset;

            while (decryptedStream.Position < decryptedStream.Length)
            {
                long chunkSize = decryptedStream.Length - decryptedStream.Position > InnerBlockSize ? InnerBlockSize : decryptedStream.Length - decryptedStream.Position;
                var buffer = decryptedStream.ReadSpecificNumberOfBytes(chunkSize);
                var encryptedByteArray = this.EncryptByteArray(buffer, cryptoParameters, containsFinalBlock && !(decryptedStream.Position < decryptedStream.Length));

                byte[] iv = new byte[InitialVectorSize];
                Buffer.BlockCopy(encryptedByteArray, encryptedByteArray.Length - InitialVectorSize, iv, 0, InitialVectorSize);
                cryptoParameters.InitialVector = iv;

                this.TransformState.CryptoTranformSettingsState.InitialVector = iv;
                this.TransformState.Offset += chunkSize;

                if (outputBytesToSkip > encryptedByteArray.Length)
                {
                    // Skip this block without writing it
                    outputBytesToSkip -= encryptedByteArray.Length;
                }
                else
                {
                    var bytesToWrite = encryptedByteArray.Skip(outputBytesToSkip).ToArray();
                    outputBytesToSkip = 0;

                    if (bytesToWrite.Length > 0)
                    {
                        encryptedStream.Write(bytesToWrite, 0, bytesToWrite.Length);
                        bytesEncrypted += bytesToWrite.Length;
                    }

                    // We want to do updates of state relative to the local encryption, so even if there is
                    // an offset in the output stream, we will pretend that we are encrypting the entire set of local data
                    this.OnStateChanged(this.TransformState, totalOutputStreamLength, chunkSize, bytesEncrypted);

                    if (totalOutputStreamLength > bytesEncrypted)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }
        }

        /// <summary>
        /// Provides information whether string header was changed after salt adding.
        /// </summary>
        /// <param name="header">File first bytes.</param>
        /// <param name="salt">Salt value.</param>
        /// <returns>True if the header starts with the salted prefix; otherwise false.</returns>
        public bool TryGetSaltFromHeader(byte[] header, out byte[] salt)
        {
            if (header.Length != SaltLength + Salted.Length)
            {
                salt = null;
                return false;
            }

            var splittedArray = this.SplitByteArrayInTwoParts(header, SaltLength);
            var actual = new string(Encoding.ASCII.GetChars(splittedArray[0]));
            salt = splittedArray[1];

            return string.Equals(Salted, actual);
        }

        /// <summary>
        /// Decrypts the array.
        /// </summary>
        /// <param name="content">Content to decrypt.</param>
        /// <param name="cryptoParameters">Key and initial vector.</param>
        /// <param name="usePadding">Indicates whether padding should be used as a part ofencrypted data.</param>
        /// <returns>Decrypted data.</returns>
        private byte[] DecryptByteArray(byte[] content, CryptoTranformSettings cryptoParameters, bool usePadding)
        {
            byte[] decryptedContent;
            using (var rijndael = Rijndael.Create())
            {
                SetCryptoProviderSettings(rijndael, usePadding);
                using (var cryptoTransform = rijndael.CreateDecryptor(cryptoParameters.Key, cryptoParameters.InitialVector))
                {
                    using (var memStream = new MemoryStream(content))
                    {
                        using (var cryptoStream = new CryptoStream(memStream, cryptoTransform, CryptoStreamMode.Read))
                        {
                            using (var resultStream = new MemoryStream())
                            {
                                cryptoStream.CopyTo(resultStream);
                                decryptedContent = resultStream.ToArray();
                            }
                        }
                    }
                }
            }

            return decryptedContent;
        }

        /// <summary>
        /// Encrypts the byte array.
        /// </summary>
        /// <param name="content">Content to encrypt.</param>
        /// <param name="cryptoParameters">Key and initial vector.</param>
        /// <param name="usePadding">Indicates whether padding should be used as a part ofencrypted data.</param>
        /// <returns>Encrypted data.</returns>
        private byte[] EncryptByteArray(byte[] content, CryptoTranformSettings cryptoParameters, bool usePadding)
        {
            byte[] encryptedContent;
            using (var rijndael = Rijndael.Create())
            {
                SetCryptoProviderSettings(rijndael, usePadding);
                using (var cryptoTransform = rijndael.CreateEncryptor(cryptoParameters.Key, cryptoParameters.InitialVector))
                {
                    using (var memStream = new MemoryStream())
                    {
                        using (var cryptoStream = new CryptoStream(memStream, cryptoTransform, CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(content, 0, content.Length);
                        }

                        encryptedContent = memStream.ToArray();
                    }
                }
            }

            return encryptedContent;
        }

        /// <summary>
        /// Prepares hash provider with needed settings
        /// </summary>
        /// <param name="provider">crypt provider</param>
        /// <param name="usePadding">Indicates whether padding should be used as a part of encrypted data.</param>
        private void SetCryptoProviderSettings(Rijndael provider, bool usePadding)
        {
            provider.Mode = CipherMode.CBC;
            provider.Padding = usePadding ? PaddingMode.PKCS7 : PaddingMode.None;
        }

        /// <summary>
        /// Splits the byte array in two parts.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="length">The length of the first part.</param>
        /// <returns>Splitted byte array.</returns>
        private List<byte[]> SplitByteArrayInTwoParts(byte[] data, int length)
        {
            if (data.Length < length)
            {
                throw new ArgumentException("Cannot split byte array. Index must be in array dimension");
            }

            var dataList = data.ToList();
            var result = new List<byte[]>() { dataList.Take(length).ToArray<byte>() };
            dataList.RemoveRange(0, length);
            result.Add(dataList.ToArray());

            return result;
        }

        private void OnStateChanged(EncryptedFileTransferState state, long total, long bytesTransferedInCurrentBlock, long bytesTransferedOverall)
        {
            this.RaiseEvent(this.StateChanged, new CryptoFilePartProcessedArgs(state, total, bytesTransferedOverall, bytesTransferedInCurrentBlock));
        }
    }
}
