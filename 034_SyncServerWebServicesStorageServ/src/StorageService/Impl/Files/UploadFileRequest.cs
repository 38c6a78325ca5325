/*
 * Uploads a file's bytes with a PUT to the item's "file" address in one of three modes. The bytes
 * can go as plain data, as plain data described by encrypted and decrypted lengths plus a key ID,
 * or encrypted on the fly by an ICryptoAlgorithm, which can resume from a saved crypto state and
 * stream offset. GetHeaders fetches the default key and prepares the crypto transform.
 * InitializeRequest fixes ContentLength and fills in a missing Range. WriteRequestBody then copies
 * or encrypts the stream. Because preparedCryptoTransform and contentLength are set only in those
 * first two steps, both must run before the body is written. The reply status decides between a
 * new version number, an upload that was not applied, and an exception.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Files
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;
    using Sync.Server.WebServices.StorageService.Client.KmsService;
    using Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices;

    public class UploadFileRequest : FileTransferRequest<FileUploadResult>
    {
        #region Fields

        private readonly ICryptoAlgorithm cryptoAlgorithm;

        private readonly IKeyManager keyManager;

        private readonly CancellationToken cancellationToken;

        private readonly EventHandler<CryptoFilePartProcessedArgs> onFilePartAddedToStream;

        /// <summary>
        /// Saved transform state; when non-empty, encryption continues from it instead of starting
        /// fresh.
        /// </summary>
        private readonly string cryptoMethodState;

        /// <summary>
        /// Set to the stream length only by the private constructor; the simple public constructor
        /// leaves it 0.
        /// </summary>
        private readonly long totalLength;

        private readonly long streamOffset;

        private readonly long encryptedLength;

        private readonly long decryptedLength;

        /// <summary>
        /// Built in GetHeaders from the default key ID and cryptoMethodState; stays null without a
        /// crypto algorithm or key.
        /// </summary>
        private PreparedCryptoTransform preparedCryptoTransform;

        private readonly Stream inputStream;

        /// <summary>
        /// Set in InitializeUnencryptedRequest and used as the number of bytes WriteRequestBody
        /// copies.
        /// </summary>
        private long contentLength;

        private bool writeFixedHeaderPart = true;

        /// <summary>
        /// Reset in GetHeaders, loaded again in EncryptDataToStream, and read by
        /// OnCryptoStateChanged to stamp the key ID.
        /// </summary>
        private KmsKeyInfo defaultKey;

        #endregion

        #region Construction

        /// <summary>
        /// Plain upload of the whole stream, with no range, no If-Match hash, and encryptedLength
        /// 0.
        /// </summary>
        public UploadFileRequest(Uri baseUri, ServerFileInfo fileInfo, Stream inputStream)
            : base(baseUri, fileInfo.ServerPath, null)
        {
            Guard.NotNull(fileInfo, "fileInfo");
            Guard.NotNull(inputStream, "inputStream");

            this.inputStream = inputStream;
            FileInfo = fileInfo;
        }

        /// <summary>
        /// No crypto algorithm but a positive encryptedLength, so IsFirstEncryptedPortion is true.
        /// X-Size then carries decryptedLength, a key ID is sent, and Content-Range totals use
        /// encryptedLength.
        /// </summary>
        public UploadFileRequest(
            Uri baseUri,
            ServerFileInfo fileInfo,
            Stream inputStream,
            string lastSyncHash,
            IKeyManager keyManager,
            ByteRange range,
            long encryptedLength,
            long decryptedLength)
            : this(baseUri, fileInfo, inputStream, lastSyncHash, range)
        {
            Guard.Requires(encryptedLength > 0, "encryptedLength");
            Guard.Requires(decryptedLength > 0, "decryptedLength");
            Guard.NotNull(keyManager, "keyManager");

            this.keyManager = keyManager;
            this.encryptedLength = encryptedLength;
            this.decryptedLength = decryptedLength;
        }

        /// <summary>
        /// With a crypto algorithm the body is encrypted while it is written; the callback, if
        /// given, gets each crypto state change.
        /// </summary>
        public UploadFileRequest(
            Uri baseUri,
            ServerFileInfo fileInfo,
            Stream inputStream,
            string lastSyncHash,
            ICryptoAlgorithm cryptoAlgorithm,
            IKeyManager keyManager,
            EventHandler<CryptoFilePartProcessedArgs> onFilePartProccessed,
            ByteRange range,
            CancellationToken cancellationToken,
            long encryptedLength)
            : this(baseUri, fileInfo, inputStream, lastSyncHash, range)
        {
            Guard.NotNull(cryptoAlgorithm, "cryptoAlgorithm");
            Guard.NotNull(keyManager, "keyManager");
            Guard.Requires(encryptedLength > 0, "encryptedLength");

            this.cryptoAlgorithm = cryptoAlgorithm;
            this.onFilePartAddedToStream = onFilePartProccessed;
            this.cancellationToken = cancellationToken;
            this.keyManager = keyManager;
            this.encryptedLength = encryptedLength;
        }

        /// <summary>
        /// Resumes encryption from cryptoMethodState at streamOffset and always sends no If-Match
        /// hash.
        /// </summary>
        public UploadFileRequest(
            Uri baseUri, 
            ServerFileInfo fileInfo, 
            Stream inputStream, 
            ICryptoAlgorithm cryptoAlgorithm, 
            IKeyManager keyManager, 
            string cryptoMethodState, 
            EventHandler<CryptoFilePartProcessedArgs> onFilePartProccessed,
            ByteRange range,
            long streamOffset,
            CancellationToken cancellationToken,
            long encryptedLength)
            : this(baseUri, fileInfo, inputStream, null, cryptoAlgorithm, keyManager, onFilePartProccessed, range, cancellationToken, encryptedLength)
        {
            this.streamOffset = streamOffset;
            this.cryptoMethodState = cryptoMethodState;
        }

        private UploadFileRequest(Uri baseUri, ServerFileInfo fileInfo, Stream inputStream, string lastSyncHash, ByteRange range)
             : base(baseUri, fileInfo.ServerPath, range)
        {
            Guard.NotNull(fileInfo, "fileInfo");
            Guard.NotNull(inputStream, "inputStream");

            FileInfo = fileInfo;
            LastSyncHash = lastSyncHash;
            // The stream length is captured now; X-Size uses this value later even if the stream
            // changes.
            totalLength = inputStream.Length;

            this.inputStream = inputStream;
        }
        #endregion

        #region Properties

        public ServerFileInfo FileInfo { get; private set; }

        public string LastSyncHash { get; private set; }

        protected override string ItemTypeUriPart
        {
            get { return "file"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }

        private bool IsFullFileUpload
        {
            get
            {
                // Decides whether Content-Range is left out. Range is only read once it is known
                // to be non-null, because the first test short-circuits.
                return Range == null || (IsFullDecryptedStreamUpload && !IsFirstEncryptedPortion) || IsSecondEncryptedPortion;
            }
        }

        private bool IsFullDecryptedStreamUpload
        {
            get
            {
                // True only for a plain upload whose range spans the whole file, e.g. Size 100
                // with range 0-99.
                return cryptoAlgorithm == null && Range.FirstBytePosition == 0 && Range.LastBytePosition == FileInfo.Size - 1;
            }
        }

        private bool IsFirstEncryptedPortion
        {
            get
            {
                // True for the constructor that takes encrypted and decrypted lengths but no
                // algorithm.
                return cryptoAlgorithm == null && encryptedLength > 0;
            }
        }

        private bool IsSecondEncryptedPortion
        {
            get
            {
                // With encryption, a range starting exactly at the algorithm's EncryptedFileOffset
                // is treated as a full upload.
                return cryptoAlgorithm != null && Range.FirstBytePosition == cryptoAlgorithm.EncryptedFileOffset;
            }
        }

        private long TotalBytesToUpload
        {
            get
            {
                // Total used in Content-Range: the file size for plain uploads, otherwise the
                // encrypted length.
                return encryptedLength == 0 ? FileInfo.Size : encryptedLength;
            }
        }

        #endregion

        #region Overrides

        protected override WebHeaderCollection GetHeaders()
        {
            var result = base.GetHeaders();

            // Cleared on every call so a key left over from an earlier attempt is not reused.
            defaultKey = null;

            if (cryptoAlgorithm != null)
            {
                defaultKey = keyManager.GetDefaultKey();
            }

            // The key is looked up only when encrypting, so plain uploads never build a transform.
            preparedCryptoTransform = defaultKey != null && cryptoAlgorithm != null
                                          ? cryptoAlgorithm.GetCryptoTransform(defaultKey.ID, cryptoMethodState)
                                          : null;

            if (!IsFullFileUpload)
            {
                // The header has the form "bytes first-last/total". For example, range 0-49 of a
                // 100-byte plain file gives "bytes 0-49/100", and with encryptedLength 200 it
                // gives "bytes 0-49/200".
                string contentRange;
                if (cryptoAlgorithm == null)
                {
                    contentRange = string.Format(
                        "bytes {0}-{1}/{2}",
                        Range.FirstBytePosition,
                        Range.LastBytePosition,
                        TotalBytesToUpload);
                }
                else
                {
                    contentRange = string.Format(
                        "bytes {0}-{1}/{2}",
                        Range.FirstBytePosition,
                        Range.LastBytePosition,
                        TotalBytesToUpload);
                }

                result.Add(HttpRequestHeader.ContentRange, contentRange);    
            }

            // Only the first chunk, or a rangeless upload, announces Last-Modified (when set) and
            // X-Upload-SHA256 (when a hash exists). Later chunks instead send the file hash as
            // X-If-Upload-SHA256.
            if (Range == null || Range.FirstBytePosition == 0)
            {
                if (FileInfo.LastModifiedDate != default(DateTime))
                {
                    result.Add(HttpRequestHeader.LastModified, FileInfo.LastModifiedDate.ToString(ServerFormats.Rfc1123PrimaryDateTimeFormat));
                }

                if (FileInfo.Hash != null)
                {
                    result.Add("X-Upload-SHA256", FileHash.GetString(FileInfo.Hash));
                }
            }
            else
            {
                // Subsequent partial uploads.
                result.Add("X-If-Upload-SHA256", FileHash.GetString(this.FileInfo.Hash));
            }

            // If-Match is sent only when a last sync hash was supplied.
            if (!string.IsNullOrEmpty(LastSyncHash))
            {
                result.Add(HttpRequestHeader.IfMatch, LastSyncHash);
            }

            // X-Size is decryptedLength for the length-described mode. Otherwise it is the
            // captured totalLength, falling back to the stream's current length when that is 0.
            result.Add(
                "X-Size",
                IsFirstEncryptedPortion
                    ? decryptedLength.ToString()
                    : (totalLength == 0 ? inputStream.Length.ToString() : totalLength.ToString()));

            // The key ID comes from a fresh GetDefaultKey call rather than the defaultKey field.
            if (cryptoAlgorithm != null || IsFirstEncryptedPortion)
            {
                result.Add("X-Key-ID", GetKeyID());
            }

            return result;
        }

        protected override void InitializeRequest(HttpWebRequestWrapper httpRequest)
        {
            base.InitializeRequest(httpRequest);
            // Write buffering is off, so every path below sets an explicit ContentLength.
            httpRequest.AllowWriteStreamBuffering = false;
            
            if (cryptoAlgorithm == null)
            {
                InitializeUnencryptedRequest(httpRequest);
                return;
            }

            // With no range, ContentLength is the algorithm's encrypted size of the whole stream;
            // with a range it is that range's byte count.
            long fileSize = inputStream.Length;
            httpRequest.ContentLength = Range == null
                                            ? cryptoAlgorithm.GetEncryptedDataSize(fileSize)
                                            : Range.ByteCount;

            // The range is filled in only after ContentLength is computed, so the encrypted size
            // is not replaced by the plain byte count. An empty stream leaves Range null.
            if (Range == null && fileSize > 0)
            {
                Range = new ByteRange(0, fileSize - 1);
            }
        }

        protected override FileUploadResult ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            switch (httpResponse.StatusCode)
            {
                case HttpStatusCode.OK:
                    // X-Version-Number must be present and parse as an int, or this call throws.
                    return new FileUploadResult(true, ParseVersionNumber(httpResponse.Headers));

                case HttpStatusCode.Accepted: // Timestamp matches and upload date times differ.
                    // The 202 case is reported as not uploaded, with version 0.
                    return new FileUploadResult(false, 0);

                // Any other status becomes a StorageServiceException with an internal error code
                // and the actual status in its message.
                default:
                    throw new StorageServiceException(
                        HttpStatusCode.InternalServerError,
                        StorageServiceErrorCode.Internal,
                        string.Format("Unexpected status code: {0}.", httpResponse.StatusCode));
            }
        }

        protected override void WriteRequestBody(Stream requestStream)
        {
            if (cryptoAlgorithm == null)
            {
                CopyStreamPart(inputStream, requestStream, contentLength);
                return;
            }

            EncryptDataToStream(requestStream);
        }

        protected override void ProcessError(ServiceException exception)
        {
            var serviceException = exception as StorageServiceException;
            // An obsolete-key error clears the key manager's default key ID before the base
            // handling runs.
            if (serviceException != null && serviceException.ErrorCode.HasValue && serviceException.ErrorCode.Value == StorageServiceErrorCode.ObsoleteKey)
            {
                keyManager.ResetDefaultKeyID();
            }

            base.ProcessError(exception);
        }

        #endregion

        #region Private methods

        private static int ParseVersionNumber(WebHeaderCollection headers)
        {
            StorageServiceClientUtils.RequireHeader("X-Version-Number", headers);
            // Throws if the header is missing; int.Parse throws on non-numeric text.
            return int.Parse(headers["X-Version-Number"]);
        }

        private string GetKeyID()
        {
            return keyManager.GetDefaultKey().ID;
        }

        private void InitializeUnencryptedRequest(HttpWebRequestWrapper httpRequest)
        {
            long fileSize = inputStream.Length;
            if (Range == null && fileSize > 0)
            {
                Range = new ByteRange(0, fileSize - 1);
            }

            // Range is defaulted first, so a non-empty stream sends its full length. For example,
            // a 10-byte stream gets range 0-9 and contentLength 10, and an empty stream gets 0.
            contentLength = Range != null ? Range.ByteCount : inputStream.Length;
            httpRequest.ContentLength = contentLength;
        }

        private void EncryptDataToStream(Stream requestStream)
        {
            // The key is fetched again here and overwrites the one loaded in GetHeaders; its
            // material and ID are what encryption and the state callback use.
            defaultKey = keyManager.GetDefaultKey();
            IFileCryptoTransform currentFileTransform = preparedCryptoTransform.Transform;

            if (onFilePartAddedToStream != null)
            {
                // The handler is attached only when a caller callback exists. The finally block
                // detaches it even if encryption throws or is cancelled.
                currentFileTransform.StateChanged += OnCryptoStateChanged;
            }

            try
            {
                if (string.IsNullOrEmpty(cryptoMethodState))
                {
                    // A fresh encryption writes the fixed header part only when the input stream
                    // is empty.
                    this.writeFixedHeaderPart = inputStream.Length == 0;
                    currentFileTransform.Encrypt(inputStream, requestStream, defaultKey.KeyMaterial, writeFixedHeaderPart, true, cancellationToken);
                }
                else
                {
                    // A resumed encryption continues from the prepared transform state at
                    // streamOffset instead of using key material.
                    currentFileTransform.Encrypt(inputStream, requestStream, preparedCryptoTransform.TransformState, true, streamOffset, cancellationToken);
                }
            }
            finally
            {
                if (onFilePartAddedToStream != null)
                {
                    currentFileTransform.StateChanged -= OnCryptoStateChanged;
                }
            }
        }

        private void OnCryptoStateChanged(object sender, CryptoFilePartProcessedArgs e)
        {
            var newState = e.CryptoState;
            // Stamps the current key's ID onto the reported state and re-raises it as new args
            // with the same byte counts.
            newState.KeyID = defaultKey.ID;
            var newArgs = new CryptoFilePartProcessedArgs(newState, e.BytesToTransfer, e.BytesTransferedOverall, e.BytesTransferedInCurrentBlock);
            onFilePartAddedToStream(sender, newArgs);
        }
        #endregion
    }
}
