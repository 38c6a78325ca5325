/*
 * Sends a GET for a file item and writes the body to a caller-supplied output stream. The request
 * can cover the whole file or a byte range. The body is copied as is, or decrypted when a crypto
 * algorithms manager is given. ProcessResponse reads the file metadata from the response headers,
 * picks the algorithm by the key ID in those headers and gets a transform. It then settles the
 * range and hands the body to DownLoadAndDecrypt or CopyStream. Decryption either starts from key
 * material or resumes from a saved transfer state. Progress events from the transform get the key
 * ID and length added before they reach the caller's handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Server.WebServices.Common.Dto;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;
using Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Files
{
    /// <summary>
    /// Interacts with file transfer service method to download file from a server
    /// to a client. Supports downloading file by block for resume support.
    /// </summary>
    public class DownloadFileRequest: FileTransferRequest<ServerFileInfo>
    {
        // Private data
        private readonly Stream outputStream;
        /// <summary>
        /// When null, no encryption header is sent and the body is copied without decryption.
        /// </summary>
        private readonly ICryptoAlgorithmsManager algorithmsManager;
        private readonly CancellationToken cancellationToken;
        /// <summary>
        /// Passed to Decrypt; the second and third constructors always set it to true, while the
        /// first takes it from lastBlock, which defaults to false.
        /// </summary>
        private readonly bool containsLastBlock;
        /// <summary>
        /// Nonzero only through the third constructor; ProcessResponse keeps the preset Range when
        /// it is nonzero and otherwise replaces Range with the whole body.
        /// </summary>
        private readonly long startPos;
        private readonly EventHandler<CryptoFilePartProcessedArgs> onStateChanged;
        /// <summary>
        /// Set only by the third constructor and handed to GetCryptoTransform; it is null with the
        /// other two constructors.
        /// </summary>
        private readonly string methodStateString;

        // Internal data
        private ICryptoAlgorithm algorithm;
        private PreparedCryptoTransform transform;
        /// <summary>
        /// When non-null, DownLoadAndDecrypt uses it instead of key material; it comes from the
        /// first constructor or from the transform's own state.
        /// </summary>
        private EncryptedFileTransferState methodState;
        /// <summary>
        /// Content-Length of the current response, reused by OnSaveCryptoState as the length it
        /// reports to the caller.
        /// </summary>
        private long fileLength;
        private ServerFileInfo response;

        /// <summary>
        /// Ranged constructor: the given range is sent as a Range header, but ProcessResponse
        /// replaces it with the whole body because startPos stays 0 here; cancellationToken stays
        /// default, which is never cancelled.
        /// </summary>
        public DownloadFileRequest( Uri baseUri, ServerPath itemServerPath, Stream outputStream,
                                    string hash, ByteRange range,
                                    ICryptoAlgorithmsManager algorithmsProvider,
                                    bool lastBlock = false,
                                    EncryptedFileTransferState methodState = null,
                                    EventHandler<CryptoFilePartProcessedArgs> stateChanged = null )
            : base( baseUri, itemServerPath, range )
        {
            Guard.NotNull( outputStream, "outputStream" );

            this.outputStream = outputStream;
            Hash = hash;
            this.algorithmsManager = algorithmsProvider;
            this.methodState = methodState;
            containsLastBlock = lastBlock;
            this.onStateChanged = stateChanged;
        }

        /// <summary>
        /// Whole-file constructor: no Range header is sent, and the transfer is treated as
        /// containing the last block.
        /// </summary>
        public DownloadFileRequest( Uri baseUri, ServerPath itemServerPath, Stream outputStream,
                                    string hash,
                                    ICryptoAlgorithmsManager algorithmsProvider, CancellationToken cancellationToken,
                                    EventHandler<CryptoFilePartProcessedArgs> stateChanged = null  )
            : base( baseUri, itemServerPath, null )
        {
            Guard.NotNull( outputStream, "outputStream" );

            this.outputStream = outputStream;
            Hash = hash;
            this.algorithmsManager = algorithmsProvider;
            containsLastBlock = true;
            this.onStateChanged = stateChanged;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Resume constructor: requests the bytes from currentPosition to the end and restores the
        /// crypto state from a string. For example, currentPosition 1000 and totalLentgh 5000 give
        /// ByteRange(1000, 4999), which is sent as the header bytes=1000-4999.
        /// </summary>
        public DownloadFileRequest( Uri baseUri, ServerPath itemServerPath, Stream outputStream,
                                    string hash,
                                    ICryptoAlgorithmsManager algorithmsProvider,
                                    long currentPosition, long totalLentgh,
                                    string currentCryptoMethodStateString,
                                    CancellationToken cancellationToken,
                                    EventHandler<CryptoFilePartProcessedArgs> stateChanged = null )
            : base( baseUri, itemServerPath, null )
        {
            Guard.NotNull( outputStream, "outputStream" );

            this.outputStream = outputStream;
            Hash = hash;
            this.algorithmsManager = algorithmsProvider;
            this.methodStateString = currentCryptoMethodStateString;
            containsLastBlock = true;
            this.onStateChanged = stateChanged;
            this.startPos = currentPosition;
            Range = new ByteRange( startPos, totalLentgh - 1 );
            this.cancellationToken = cancellationToken;
        }

        public string Hash { get; private set; }
        /// <summary>
        /// Transform state after decryption finishes; it stays null when the body is copied without
        /// decryption or nothing is written.
        /// </summary>
        public EncryptedFileTransferState DecryptionMethodState { get; private set; }

        protected override TraceOptions TraceOptions
        {
            get { return TraceOptions.Headers; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        protected override WebHeaderCollection GetHeaders()
        {
            WebHeaderCollection result = base.GetHeaders();

            if ( algorithmsManager != null )
                result.Add( "X-Encryption-Supported", "true" );

            return result;
        }

        protected override List<NameValue> GetQueryStringParameters()
        {
            List<NameValue> result = base.GetQueryStringParameters();

            // The sha256 parameter is added only for a non-empty hash.
            if( !String.IsNullOrEmpty( Hash ) )
                result.Add( new NameValue( "sha256", Hash ) );

            return result;
        }

        protected override void InitializeRequest( HttpWebRequestWrapper httpRequest )
        {
            base.InitializeRequest( httpRequest );
            // A null Range sends no Range header, so the whole file is requested.
            if( Range != null )
                httpRequest.AddRange( Range.FirstBytePosition, Range.LastBytePosition );
        }

        protected override ServerFileInfo ProcessResponse( HttpWebResponseWrapper httpResponse, Stream responseStream )
        {
            // Kept in a field because OnSaveCryptoState later reads its CryptoKeyID.
            response = FileInfoHelper.GetFileInfo( httpResponse.Headers, ItemServerPath );

            if ( algorithmsManager != null )
            {
                algorithm = algorithmsManager.GetCryptoAlgorithmByKeyID( response.CryptoKeyID );
                // Sets transform and methodState, which DownLoadAndDecrypt reads. A non-null
                // TransformState from the transform replaces any state given to the constructor.
                transform = algorithm.GetCryptoTransform(response.CryptoKeyID, methodStateString);

                if (transform.TransformState != null)
                {
                    methodState = transform.TransformState;
                }
            }

            // Convert.ToInt64 turns a missing header (null) into 0.
            long contentLength = Convert.ToInt64( httpResponse.Headers["Content-Length"] );
            fileLength = contentLength;

            // If startPos == 0 and we request not the part of file, initialize range.
            if (startPos == 0)
                Range = new ByteRange(0, contentLength - 1);

            // With an empty body the range becomes 0 to -1. When the range reports no bytes,
            // nothing is written and null is returned instead of the file info.
            if (Range.ByteCount == 0)
                return null;

            // Copy part of input stream to output stream
            if ( algorithmsManager != null )
                DownLoadAndDecrypt(responseStream);
            else
                CopyStream(responseStream, outputStream);

            return response;
        }

        /// <summary>
        /// Does nothing when the response stream is null.
        /// </summary>
        void DownLoadAndDecrypt(Stream responseStream)
        {
            if (responseStream != null)
            {
                // subscribe event handler
                if ( onStateChanged != null )
                    transform.Transform.StateChanged += OnSaveCryptoState;
                // The try/finally detaches OnSaveCryptoState even when Decrypt throws, so the
                // transform does not keep calling into this request.
                try
                {
                    // Resume path: decrypts from the saved state rather than the server key
                    // material, passing false as the extra argument; the return skips the
                    // key-material call below.
                    if (methodState != null)
                    {
                        transform.Transform.Decrypt(responseStream, outputStream, methodState, containsLastBlock,
                                                    Range, cancellationToken, false);
                        DecryptionMethodState = transform.Transform.TransformState;
                        return;
                    }
                    transform.Transform.Decrypt(responseStream, outputStream, transform.ServerKeyInfo.KeyMaterial,
                                                containsLastBlock, Range, cancellationToken);
                    DecryptionMethodState = transform.Transform.TransformState;
                }
                finally
                {
                    // unsubscribe event handler
                    if ( onStateChanged != null )
                        transform.Transform.StateChanged -= OnSaveCryptoState;
                }
            }
        }
        

        /// <summary>
        /// Adapts transform progress events for the caller. The event's state object gets this
        /// file's key ID, and a zero TotalLength is filled with the response's Content-Length. New
        /// event args carrying fileLength are then raised with the original sender.
        /// </summary>
        void OnSaveCryptoState(object sender, CryptoFilePartProcessedArgs e)
        {
            EncryptedFileTransferState status = e.CryptoState;
            status.KeyID = response.CryptoKeyID;

            if (status.TotalLength == 0)
                status.TotalLength = fileLength;

            CryptoFilePartProcessedArgs arg = new CryptoFilePartProcessedArgs(
                                            status,
                                            fileLength,
                                            e.BytesTransferedOverall,
                                            e.BytesTransferedInCurrentBlock
                                            );
            if(onStateChanged!=null)
                onStateChanged.Invoke(sender, arg);
        }
    }
}
