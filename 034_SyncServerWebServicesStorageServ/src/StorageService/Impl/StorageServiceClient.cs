using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.Entities.Events.FileSpace;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Paging;
using Sync.Common.Entities.Permissions;
using Sync.Common.Entities.Newsfeed;
using Sync.Server.WebServices.StorageService.Client.Common;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;
using Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Deletion;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Events;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Files;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Folders;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Info;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Links;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Locks;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Move;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Newsfeed;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Permissions;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Search;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Tags;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.UnlockRequests;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Versions;
using Sync.Server.WebServices.StorageService.Client.KmsService;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl
{
    /// <summary>
    /// Represents a service client that uses the SyncStorageService Web Service (Storage Service).
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
        Justification = "Client library has to depend on a lot of domain code.")]
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly",
        MessageId = "String")]
    public class StorageServiceClient : ServiceClientBase, IStorageServiceClient
    {
        public const int DefaultBatchSize = 100;

        private const string SaltHeader = "Salted__";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ICryptoAlgorithmsManager cryptoAlgorithmsManager;
        private readonly IKeyManager keyManager;

        #region [Constructors]

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageServiceClient" /> class.
        /// </summary>
        /// <param name="authTokenManager">The authentication token manager.</param>
        /// <param name="configurationManager">The service configuration manager.</param>
        /// <param name="algorithmsManager">The cryptographic algorithm manager.</param>
        /// <param name="keyManager">The key manager.</param>
        /// <param name="requestTraceFileManager">The request tracing manager.</param>
        public StorageServiceClient(
            IAuthTokenManager authTokenManager,
            IServiceClientConfigurationManager configurationManager,
            ICryptoAlgorithmsManager algorithmsManager,
            IKeyManager keyManager,
            IRequestTraceFileManager requestTraceFileManager)
            : base(authTokenManager, configurationManager, requestTraceFileManager)
        {
            this.keyManager = keyManager;
            this.cryptoAlgorithmsManager = algorithmsManager;
        }

        #endregion

        #region [Properties]

        /// <summary>
        /// Gets the client service configuration.
        /// </summary>
        /// <value>The client service configuration.</value>
        protected override ServiceClientConfiguration Configuration
        {
            get { return ConfigurationManager.StorageServiceConfiguration; }
        }

        #endregion

        #region [IStorageServiceClient Members]

        /// <summary>
        /// Creates a folder.
        /// </summary>
        /// <param name="path">The path to the folder to be created.</param>
        /// <returns>
        /// A server response. Usually does not contain <see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="path"/> is <c>null</c>.</exception>
        public ServerResponse CreateFolder(ServerPath path)
        {
            Guard.NotNull(path, "path");

            var request = new CreateFolderRequest(Configuration.BaseUri, path);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Creates a link.
        /// </summary>
        /// <param name="path">The path to be linked.</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="isSyncedByDefault">if set to <c>true</c> the link should be synced by default.
        /// Set to <c>null</c> to keep the default value.
        /// In this case server assumes <c>false</c> value for this parameter. </param>
        /// <returns>
        /// A server response. Usually does not contain <see cref="ServerResponse.Data" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="path"/> is <c>null</c>.
        /// </exception>
        public ServerResponse CreateLink(ServerPath path, ServerPath targetPath, bool? isSyncedByDefault)
        {
            Guard.NotNull(targetPath, "targetPath");
            Guard.NotNull(path, "path");
            
            var request = new CreateLinkRequest(Configuration.BaseUri, path, targetPath, isSyncedByDefault);
            return ExecuteRequest<EmptyResponse>(request);            
        }

        /// <summary>
        /// Deletes a file or folder.
        /// </summary>
        /// <param name="path">The path to the file or folder to be deleted.</param>
        /// <param name="fileHash">The file hash. If set to <c>null</c>, the entire file system entry will be deleted.</param>
        /// <returns>
        /// A server response. Usually does not contain <see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="path"/> is <c>null</c>.</exception>
        public ServerResponse DeleteFile(ServerPath path, string fileHash)
        {
            Guard.NotNull(path, "path");
            Guard.NotNullOrEmpty(fileHash, "fileHash");

            var request = new DeleteFileRequest(Configuration.BaseUri, path, fileHash);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Deletes multiple files, folders and links.
        /// </summary>
        /// <param name="items">The batch delete items.</param>
        /// <returns>
        /// A server response containing batch delete results.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="items"/> is <c>null</c>.</exception>
        public ServerResponse<BatchDeleteResult[]> DeleteItems(IEnumerable<BatchDeleteItem> items)
        {
            Guard.NotNull(items, "items");

            var request = new BatchDeleteRequest(Configuration.BaseUri, items);
            return ExecuteRequest<BatchDeleteResult[]>(request);
        }

        /// <summary>
        /// Forcibly deletes multiple files, folders and links. Could delete unsynced links.
        /// </summary>
        /// <param name="items">The batch delete items.</param>
        /// <returns>
        /// A server response containing batch delete results.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="items"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="items"/> collections contains <c>null</c> items.</exception>
        public ServerResponse<BatchDeleteResult[]> ForceDeleteItems(IEnumerable<BatchDeleteItem> items)
        {
            Guard.NotNull(items, "items");

            var request = new BatchDeleteRequest(Configuration.BaseUri, items, true);
            return ExecuteRequest<BatchDeleteResult[]>(request);
        }

        /// <summary>
        /// Deletes a link.
        /// </summary>
        /// <param name="path">The path to the link to be deleted.</param>
        /// <param name="localFolderDeleted">Is the local folder already deleted and only the link should be deleted.</param>
        /// <returns>
        /// A server response. Usually does not contain <see cref="ServerResponse.Data" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="path" /> is <c>null</c>.
        /// </exception>
        public ServerResponse DeleteLink(ServerPath path, bool localFolderDeleted = false)
        {
            Guard.NotNull(path, "path");

            var request = new DeleteLinkRequest(Configuration.BaseUri, path, localFolderDeleted);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Downloads a file.
        /// </summary>
        /// <param name="path">The path to the file to be downloaded.</param>
        /// <param name="outputStream">A stream used to write data received from the server. The stream must be readable, writable and seekable.</param>
        /// <param name="hash">
        /// The file hash. If set to <c>null</c>, the server will assume that client requests a newest file.
        /// If set to a non-<c>null</c> value, the server will assume that client requests a file which matches the specified hash. 
        /// </param>
        /// <param name="onStateChanged">An event handler for download progress. Could be <c>null</c>.</param>
        /// <param name="cancellationToken">A cancallation token.</param>
        /// <returns>
        /// A server response containing file information.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="path"/> is <c>null</c> or <paramref name="outputStream"/> is <c>null</c>.</exception>
        public ServerResponse DownloadFile(ServerPath path, Stream outputStream, string hash, EventHandler<CryptoFilePartProcessedArgs> onStateChanged, CancellationToken cancellationToken)
        {
            Guard.NotNull(path, "path");
            Guard.NotNull(outputStream, "outputStream");

            var request = new DownloadFileRequest(Configuration.BaseUri, path, outputStream, hash, cryptoAlgorithmsManager, cancellationToken, onStateChanged);
            return ExecuteRequest<ServerFileInfo>(request);
        }

        /// <summary>
        /// Resumes a file download. Note that file upload can only be resumed within the transfer time threshold.
        /// If it's impossible to resume a transfer (for example, if outputStream already contains more data than
        /// the server has for this file), a file download will start from the beginning.
        /// </summary>
        /// <param name="path">The path to the file to be downloaded.</param>
        /// <param name="outputStream">A stream used to write data received from the server. The stream must be readable, writable and seekable.</param>
        /// <param name="hash">
        /// The file hash. If set to <c>null</c>, the server will assume that client requests a newest file.
        /// If set to a non-<c>null</c> value, the server will assume that client requests a file which matches the specified hash. 
        /// </param>
        /// <param name="currentMethodState">Value returned by the upload server in the previous upload attempt.</param>
        /// <param name="onStateChanged">An event handler for download progress. Could be <c>null</c>.</param>
        /// <param name="cancellationToken">A cancallation token.</param>
        /// <returns>
        /// A server response containing file information.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="path"/> is <c>null</c> or <paramref name="outputStream"/> is <c>null</c>.</exception>
        /// <exception cref="System.InvalidOperationException">Crypto method state does not match the offset.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="path"/> is <c>null</c>.</exception>
        public ServerResponse ResumeDownloadFile(ServerPath path, Stream outputStream, string hash, string currentMethodState, EventHandler<CryptoFilePartProcessedArgs> onStateChanged, CancellationToken cancellationToken)
        {
            Guard.NotNull(path, "path");
            Guard.NotNull(outputStream, "outputStream");
            Guard.NotNullOrEmpty(currentMethodState, "currentMethodState");

            var lenght = outputStream.Length;
            var cryptoAlgorithmVersion = cryptoAlgorithmsManager.GetCryptoAlgorithmVersion(currentMethodState);
            var cryptoAlgorithm = cryptoAlgorithmsManager.GetCryptoAlgorithm(cryptoAlgorithmVersion);
            var state = cryptoAlgorithm.GetTransferState(currentMethodState);
            var offset = state.Offset;
            if (lenght < offset - cryptoAlgorithm.EncryptedFileOffset)
            {
                throw new InvalidOperationException("Crypto method state does not match the offset.");
            }

            outputStream.Position = offset - cryptoAlgorithm.EncryptedFileOffset;

            var lenghtFormServer = state.TotalLength;

            var request = new DownloadFileRequest(Configuration.BaseUri, path, outputStream, hash, cryptoAlgorithmsManager, offset, lenghtFormServer, currentMethodState, cancellationToken, onStateChanged);

            return ExecuteRequest<ServerFileInfo>(request);
        }

        /// <summary>
        /// Uploads a file.
        /// </summary>
        /// <param name="serverFileInfo">The server info about the file to be uploaded. Note that <see cref="ServerFileInfo.Path"/>, <see cref="ServerFileInfo.Hash"/> and <see cref="ServerFileInfo.FileSize"/> properties are required.</param>
        /// <param name="inputStream">A stream which contains data to be uploaded. The contents of this stream must match with the information contained in <paramref name="serverFileInfo"/>.</param>
        /// <param name="lastSyncHash">The hash of the file that client has last synced. Could be <c>null</c>.</param>
        /// <param name="onPartUploaded">An event handler for a file part uploading. Could be <c>null</c>.</param>
        /// <param name="cancellationToken">A cancallation token.</param>
        /// <returns>
        /// A server response containing file upload result.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="serverFileInfo"/> is <c>null</c> or <paramref name="inputStream"/> is <c>null</c>.</exception>
        public ServerResponse<FileUploadResult> UploadFile(ServerFileInfo serverFileInfo, Stream inputStream, string lastSyncHash, EventHandler<CryptoFilePartProcessedArgs> onPartUploaded, CancellationToken cancellationToken)
        {
            Guard.NotNull(serverFileInfo, "serverFileInfo");
            Guard.NotNull(inputStream, "inputStream");

            var key = keyManager.GetDefaultKey();
            var cryptoAlgorithmVersion = key.Version;
            var cryptoAlgorithm = cryptoAlgorithmsManager.GetCryptoAlgorithm(cryptoAlgorithmVersion);

            if (inputStream.Length == 0)
            {
                var requestZero = new UploadFileRequest(Configuration.BaseUri, serverFileInfo, inputStream, lastSyncHash, cryptoAlgorithm, keyManager, null, null, CancellationToken.None, cryptoAlgorithm.GetEncryptedDataSize(inputStream.Length));
                return ExecuteRequest<FileUploadResult>(requestZero);
            }

            using (MemoryStream memoryStream = new MemoryStream())
            {
                memoryStream.Write(System.Text.Encoding.ASCII.GetBytes(SaltHeader), 0, SaltHeader.Length);
                var checkRequest = new UploadFileRequest(Configuration.BaseUri, serverFileInfo, memoryStream, lastSyncHash, keyManager, new ByteRange(0, SaltHeader.Length - 1), cryptoAlgorithm.GetEncryptedDataSize(inputStream.Length), inputStream.Length);
                memoryStream.Position = 0;
                var response = ExecuteRequest<FileUploadResult>(checkRequest);
                if (response.Data.IsCompleted)
                {
                    Logger.Debug("Content of file '{0}' already exists on the server.", serverFileInfo.ServerPath);
                    return response;
                }
            }           

            var request = new UploadFileRequest(Configuration.BaseUri, serverFileInfo, inputStream, lastSyncHash, cryptoAlgorithm, keyManager, onPartUploaded, new ByteRange(SaltHeader.Length, cryptoAlgorithm.GetEncryptedDataSize(inputStream.Length)-1), cancellationToken, cryptoAlgorithm.GetEncryptedDataSize(inputStream.Length));
            return ExecuteRequest<FileUploadResult>(request);
        }

        /// <summary>
        /// Uploads a file.
        /// </summary>
        /// <param name="serverFileInfo">The server info about the file to be uploaded. Note that <see cref="ServerFileInfo.Path"/>, <see cref="ServerFileInfo.Hash"/> and <see cref="ServerFileInfo.FileSize"/> properties are required.</param>
        /// <param name="inputStream">A stream which contains data to be uploaded. The contents of this stream must match with the information contained in <paramref name="serverFileInfo"/>.</param>
        /// <returns>
        /// A server response containing file upload result.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="serverFileInfo"/> is <c>null</c> or <paramref name="inputStream"/> is <c>null</c>.</exception>
        public ServerResponse<FileUploadResult> UploadFile(ServerFileInfo serverFileInfo, Stream inputStream)
        {
            Guard.NotNull(serverFileInfo, "serverFileInfo");
            Guard.NotNull(inputStream, "inputStream");

            var request = new UploadFileRequest(Configuration.BaseUri, serverFileInfo, inputStream);
            return ExecuteRequest<FileUploadResult>(request);
        }

        /// <summary>
        /// Resumes a file upload. Note that file upload can only be resumed within upload start time threshold.
        /// </summary>
        /// <param name="serverFileInfo">The server info about the file to be uploaded. Note that <see cref="ServerFileInfo.Path"/>, <see cref="ServerFileInfo.Hash"/> and <see cref="ServerFileInfo.FileSize"/> properties are required.</param>
        /// <param name="inputStream">A stream which contains data to be uploaded. The contents of this stream must match with the information contained in <paramref name="serverFileInfo"/>.</param>
        /// <param name="currentCryptoMethodState">Value returned by the upload server in the previous upload attempt.</param>
        /// <param name="onPartUploaded">An event handler for a file part uploading. Could be <c>null</c>.</param>
        /// <param name="cancellationToken">A cancallation token.</param>
        /// <returns>
        /// A server response containing file upload result.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="serverFileInfo"/> is <c>null</c> or <paramref name="inputStream"/> is <c>null</c>.</exception>
        /// <exception cref="System.InvalidOperationException">Crypto method state does not match the offset.</exception>
        public ServerResponse<FileUploadResult> ResumeUploadFile(ServerFileInfo serverFileInfo, Stream inputStream, string currentCryptoMethodState, EventHandler<CryptoFilePartProcessedArgs> onPartUploaded, CancellationToken cancellationToken)
        {
            Guard.NotNull(serverFileInfo, "serverFileInfo");
            Guard.NotNull(inputStream, "inputStream");
            Guard.NotNullOrEmpty(currentCryptoMethodState, "currentCryptoMethodState");

            var uploadInfoResponse = GetFileUploadInfo(serverFileInfo.ServerPath);
            var uploadInfo = uploadInfoResponse.Data;
            if (uploadInfo == null || FileHash.GetString(serverFileInfo.Hash) != uploadInfo.FileHash || uploadInfo.UploadedFileSize == 0)
            {
                // file upload info is not available
                // Start upload from the beggining
                inputStream.Position = 0;
                return UploadFile(serverFileInfo, inputStream, null, onPartUploaded, cancellationToken);
            }

            var length = uploadInfo.UploadedFileSize;
           
            var key = keyManager.GetDefaultKey();
            var cryptoAlgorithmVersion = key.Version;
            var cryptoAlgorithm = cryptoAlgorithmsManager.GetCryptoAlgorithm(cryptoAlgorithmVersion);

            var offset = cryptoAlgorithm.GetTransferState(currentCryptoMethodState).Offset;

            if (offset + cryptoAlgorithm.EncryptedFileOffset > length)
            {
                throw new InvalidOperationException("Crypto method state does not match the offset.");
            }

            inputStream.Position = offset;

            var request = new UploadFileRequest(Configuration.BaseUri, serverFileInfo, inputStream, cryptoAlgorithm, keyManager, currentCryptoMethodState,
                onPartUploaded, new ByteRange(length, cryptoAlgorithm.GetEncryptedDataSize(inputStream.Length) - 1), length - (offset + cryptoAlgorithm.EncryptedFileOffset), cancellationToken, cryptoAlgorithm.GetEncryptedDataSize(inputStream.Length));
            return ExecuteRequest<FileUploadResult>(request);            
        }

        /// <summary>
        /// Checks whether the specified folder exists.
        /// </summary>
        /// <param name="path">The path to the folder.</param>
        /// <returns>
        /// A server response with <see cref="ServerResponse.Data"/> containing <c>true</c> if the specified folder exists; otherwise <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="path"/> is <c>null</c>.</exception>
        public ServerResponse<bool> FolderExists(ServerPath path)
        {
            Guard.NotNull(path, "path");

            var request = new FolderExistsRequest(Configuration.BaseUri, path);
            return ExecuteRequest<bool>(request);
        }

        /// <summary>
        /// Forcibly Deletes a file.
        /// </summary>
        /// <param name="path">The path to the file to be deleted.</param>
        /// <returns>
        /// A server response. Usually does not contain <see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="path"/> is <c>null</c>.</exception>
        public ServerResponse ForceDeleteFile(ServerPath path)
        {
            Guard.NotNull(path, "path");

            var request = new DeleteFileRequest(Configuration.BaseUri, path, null);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Forcibly Deletes a folder.
        /// </summary>
        /// <param name="path">The path to the folder to be deleted.</param>
        /// <returns>
        /// A server response. Usually does not contain <see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="path"/> is <c>null</c>.</exception>
        public ServerResponse ForceDeleteFolder(ServerPath path)
        {
            Guard.NotNull(path, "path");

            var request = new ForceDeleteFolderRequest(Configuration.BaseUri, path);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Moves a file or folder.
        /// </summary>
        /// <param name="path">The path to the file or folder to be moved.</param>
        /// <param name="newPath">The new path to the file or folder.</param>
        /// <param name="expectedCurrentRevision">The expected file system entry revision. Set to <c>null</c> to skip that check.</param>
        /// <returns>
        /// A server response. Usually does not contain <see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="path"/> is <c>null</c> or 
        /// <paramref name="newPath"/> is <c>null</c>.
        /// </exception>
        public ServerResponse MoveItem(ServerPath path, ServerPath newPath, long? expectedCurrentRevision)
        {
            Guard.NotNull(path, "path");
            Guard.NotNull(newPath, "newPath");

            var request = new MoveItemRequest(Configuration.BaseUri, path, newPath, expectedCurrentRevision);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Gets available (unused) name for the specified path based on the original name from the path.
        /// If a file system entry with the specified path is not deleted, "_NameCollision" suffix will be appended to the name.
        /// If that name is busy too, the "_NameCollision #" suffix will be appended, where # is an integer starting from 1.
        /// For example, consider the specified path is \Folder1\File1.ext and \Folder1 path has the following entries:
        /// - File1.ext (deleted);
        /// - File1_NameCollision.ext (not deleted).
        /// The "File1.ext" is deleted, so server will return  the name "File1.ext" as an available name.
        /// 
        /// If Folder1 contains the following entries:
        /// - File1.ext (deleted);
        /// - File1_NameCollision.ext (deleted);
        /// - File1_NameCollision 1.ext (not deleted);
        /// - File1_NameCollision 2.ext (not deleted)
        /// The servcr will return the name "File1_NameCollision 3.ext" since that name is unused.
        /// </summary>
        /// <param name="initialPath">The initial path.</param>
        /// <param name="entryType">The entry type. If set to <see cref="ServerFileSystemEntryType.Both"/> then all file system entries will be checked.</param>
        /// <returns>A server response containing an available name for specified path.</returns>
        public ServerResponse<string> GetAvailableName(ServerPath initialPath, ServerFileSystemEntryType entryType)
        {
            Guard.NotNull(initialPath, "initialPath");

            var request = new GetAvailableNameRequest(Configuration.BaseUri, initialPath, entryType);
            return ExecuteRequest<string>(request);
        }

        /// <summary>
        /// Gets server events.
        /// </summary>
        /// <param name="fileSpaceRevisions">A list of shared and personal file space revisions.</param>
        /// <param name="organizationRevision">An organization revision.</param>
        /// <param name="policyRevision">A policy revision.</param>
        /// <returns>
        /// Server events response.
        /// </returns>
        public ServerEventsResponse GetEvents(FileSpaceRevision[] fileSpaceRevisions, long organizationRevision, long policyRevision)
        {
            Guard.NotNull(fileSpaceRevisions, "fileSpaceRevisions");

            return ExecuteRequest<ServerEventsResponse>(new GetEventsRequest(Configuration.BaseUri, fileSpaceRevisions, organizationRevision, policyRevision)).Data;
        }

        /// <summary>
        /// Gets file information.
        /// </summary>
        /// <param name="path">The path to the file which info needs to be obtained.</param>
        /// <param name="hash">
        /// The file hash. If set to <c>null</c>, the server will assume that client requests information about a newest file.
        /// If set to a non-<c>null</c> value, the server will assume that client requests information about a file which matches the specified hash.
        /// </param>
        /// <returns>A server response containing file information.</returns>
        public ServerResponse<ServerFileInfo> GetFileInfo(ServerPath path, string hash)
        {
            Guard.NotNull(path, "path");

            var request = new GetFileInfoRequest(Configuration.BaseUri, path, hash);
            return ExecuteRequest<ServerFileInfo>(request);
        }

        /// <summary>
        /// Gets the information about the partially uploaded content from the last file upload attempt. This information can be used to resume upload
        /// of that content.
        /// 
        /// Note: due to protocol constraints, server returns this information only if the file upload is resumed within
        /// the same session.
        /// </summary>
        /// <param name="path">The path to the file which info needs to be obtained.</param>
        /// <returns>A server response containing file upload information.</returns>
        public ServerResponse<FileUploadInfo> GetFileUploadInfo(ServerPath path)
        {
            Guard.NotNull(path, "path");

            var request = new GetFilePartsUploadStatusRequest(Configuration.BaseUri, path);
            return ExecuteRequest<FileUploadInfo>(request);
        }

        /// <summary>
        /// Gets file versions.
        /// </summary>
        /// <param name="path">The path to the file which versions need to be obtained.</param>
        /// <returns>A server response containing available versions of the specified file.</returns>
        public ServerResponse<ServerFileVersionInfo[]> GetFileVersions(ServerPath path)
        {
            Guard.NotNull(path, "path");

            var request = new GetFileVersionsRequest(Configuration.BaseUri, path);
            return ExecuteRequest<ServerFileVersionInfo[]>(request);
        }

        /// <summary>
        /// Restores the specified file version.
        /// </summary>
        /// <param name="serverPath">The server path to the file to be restored.</param>
        /// <param name="versionNumber">The number of version to be restored.</param>
        /// <returns>
        /// A server response. Usually does not contain <see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="serverPath"/> is <c>null</c>.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="versionNumber"/> is non-positive.</exception>
        public ServerResponse RestoreFileVersion(ServerPath serverPath, int versionNumber)
        {
            Guard.NotNull(serverPath, "serverPath");
            Guard.Requires(versionNumber > 0, "versionNumber");

            var request = new RestoreFileVersionRequest(Configuration.BaseUri, serverPath, versionNumber);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Starts the asynchronous operation for obtaining file system entries from the specified folder.
        /// </summary>
        /// <param name="serverPath">The server path.</param>
        /// <param name="folderFilter">The specific folders to obtain information about. Can be <c>null</c>, in which case information will be obtained about
        /// all folders.</param>
        /// <param name="options">Specifies options for this method. See <see cref="GetFolderEntriesOptions"/></param>
        /// <param name="batchSize">Specifies how many entries can server send in one batch. Big values provide overall speed improvements
        /// but small values are more convenient for GUI.</param>
        public Response<IEnumerable<ServerFileSystemEntryInfo[]>> BeginGetFolderEntries(ServerPath serverPath, IEnumerable<string> folderFilter = null, GetFolderEntriesOptions options = GetFolderEntriesOptions.None, int batchSize = DefaultBatchSize)
        {
            Guard.NotNull(serverPath, "serverPath");

            var request = new GetFolderEntriesRequest(Configuration.BaseUri, serverPath, options, folderFilter, batchSize);
            return BeginExecuteRequest<IEnumerable<ServerFileSystemEntryInfo[]>>(request);
        } 

        /// <summary>
        /// Gets (finds) file system entries by search query.
        /// </summary>
        /// <param name="query">The search query.</param>
        /// <returns>
        /// A server reponse containing found entries.
        /// </returns>
        public ServerResponse<SearchResultInfo> GetSearchResultEntries(SearchRequestQuery query)
        {
            Guard.NotNull(query, "query");
            Guard.NotNull(query.ServerPath, "ServerPath", "query.ServerPath != null");
            Guard.NotNull(query.Identity, "Identity", "query.Identity != null");

            var request = new KeywordSearchRequest(Configuration.BaseUri, query);
            return ExecuteRequest<SearchResultInfo>(request);
        }

        /// <summary>
        /// Gets permission information (<see cref="PermissionInfo" />) for the specified file system entry (<paramref name="path" />)
        /// and the grantee (<paramref name="granteeIdentity" />).
        /// </summary>
        /// <param name="path">The path of the file system entry.</param>
        /// <param name="granteeIdentity">The grantee identity.</param>
        /// <returns>
        /// A server response containing permission info.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="path" /> is <c>null</c> or
        /// <paramref name="granteeIdentity" /> is <c>null</c>.
        /// </exception>
        public ServerResponse<Permission> GetPermission(ServerPath path, GuidIdentity granteeIdentity)
        {
            Guard.NotNull(path, "path");
            Guard.NotNull(granteeIdentity, "granteeIdentity");

            var request = new GetUserPermissionRequest(Configuration.BaseUri, path, granteeIdentity);
            return ExecuteRequest<Permission>(request);
        }

        /// <summary>
        /// Gets all permissions for the current user.
        /// </summary>
        /// <returns>
        /// A server response containing permissions.
        /// </returns>
        public ServerResponse<Permission[]> GetPermissions()
        {
            var request = new GetPermissionsRequest(Configuration.BaseUri);
            return ExecuteRequest<Permission[]>(request);
        }

        /// <summary>
        /// Gets grantee permissions for the specified file system entry.
        /// </summary>
        /// <param name="path">The path to the file system entry.</param>
        /// <param name="pageNumber">Query page number. Default value is 1.</param>
        /// <param name="pageSize">Query page size.</param>
        /// <param name="sortType">The specific type of sorting.</param>
        /// <param name="sortDirection">The sort direction.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="path"/> is <c>null</c>.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="pageNumber"/> or <paramref name="pageSize"/> are non-positive.</exception>
        /// <returns>
        /// A server response containing permissions.
        /// </returns>
        public ServerResponse<QueryResults<ShareDialogPermission>> GetShareDialogPermissions(ServerPath path, int pageNumber, int pageSize, ShareDialogPermissionSortType sortType, SortDirection sortDirection)
        {
            Guard.NotNull(path, "path");
            Guard.Requires(pageNumber > 0, "pageNumber");
            Guard.Requires(pageSize > 0, "pageSize");

            var request = new GetPermissions3Request(Configuration.BaseUri, path, pageNumber, pageSize, sortType, sortDirection);
            return ExecuteRequest<QueryResults<ShareDialogPermission>>(request);
        }

        /// <summary>
        /// Updates permissions for the specified file system entry (<paramref name="path" />)
        /// and the grantee (<paramref name="granteeIdentity" />).
        /// </summary>
        /// <param name="path">The path of the file system entry.</param>
        /// <param name="isGranteeNotified">if set to <c>true</c> the grantee is notified.</param>
        /// <param name="permissionLevel">The specific permission level.</param>
        /// <param name="granteeIdentity">The grantee identity.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="path" /> is <c>null</c>.
        /// </exception>
        public ServerResponse PatchPermission(ServerPath path, bool? isGranteeNotified, PermissionLevel? permissionLevel, GuidIdentity granteeIdentity = null)
        {
            Guard.NotNull(path, "path");

            var request = new PatchPermissionsRequest(Configuration.BaseUri, path, isGranteeNotified, permissionLevel, granteeIdentity);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Gets permanent external permissions for the specified file system entry.
        /// </summary>
        /// <param name="path">The path to the file system entry.</param>
        /// <param name="isDirect">if set to <c>true</c> than permission is direct.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="path"/> is <c>null</c>.</exception>
        /// <returns>
        /// A server response containing permissions.
        /// </returns>
        public ServerResponse<Permission> GetPermanentExternalPermission(ServerPath path, bool isDirect = false)
        {
            Guard.NotNull(path, "path");

            ServerResponse<ShareDialogPermission> response = ExecuteRequest<ShareDialogPermission>(new PostPermissions3Request(Configuration.BaseUri, path, null, isDirect));
            ShareDialogPermission permission = response.Data;
            long revision = response.Revision.Value;

            return new ServerResponse<Permission>(revision, new Permission(path, permission.GranteeIdentity, permission.PermissionLevel, permission.IsLinked, 
                null, null, null, null, null, permission.Password, null, isDirect: isDirect, isGranteeNotified: permission.IsGranteeNotified));
        }

        /// <summary>
        /// Grants the specified permission for the specified file system entry.
        /// If the permission already exists, it will be overwritten.
        /// </summary>
        /// <param name="path">The path to the file system entry.</param>
        /// <param name="granteeIdentity">The grantee identity.</param>
        /// <param name="permissionLevel">The permission level to be granted.</param>
        /// <param name="isSyncedByDefault">if set to <c>true</c> the entry should be synced by default.
        /// Set to <c>null</c> to keep the default value.
        /// In this case server assumes <c>false</c> value for this parameter.</param>
        /// <returns>
        /// A server response. Usually does not contain<see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="path"/> is <c>null</c> or 
        /// <paramref name="granteeIdentity"/> is <c>null</c>.
        /// </exception>
        public ServerResponse GrantPermission(ServerPath path, Identity granteeIdentity, PermissionLevel permissionLevel, bool isSyncedByDefault = true)
        {
            Guard.NotNull(path, "path");
            Guard.NotNull(granteeIdentity, "granteeIdentity");

            var request = new GrantPermissionRequest(Configuration.BaseUri, path, granteeIdentity, permissionLevel, isSyncedByDefault);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Grants the specified external permission for the specified file system entry with password and with direct/indirect configuration
        /// If the permission already exists, it will be overwritten.
        /// </summary>
        /// <param name="path">The path to the file system entry.</param>
        /// <param name="isDirect">Specifies whether the link is direct(when password is set) or indirect.</param>
        /// <param name="password">The password to be stored.</param>
        /// <returns>
        /// A server response. Usually does not contain<see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="path"/> is <c>null</c>.
        /// </exception>
        public ServerResponse<ShareDialogPermission> GrantExternalPermission(ServerPath path, string password, bool isDirect)
        {
            Guard.NotNull(path, "path");

            var request = new PostPermissions3Request(Configuration.BaseUri, path, password, isDirect);
            return ExecuteRequest<ShareDialogPermission>(request);
        }
        
        /// <summary>
        /// Permanently deletes a specified file system entry.
        /// </summary>
        /// <param name="path">The path to file system entry.</param>
        /// <returns>
        /// A server response. Usually does not contain <see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="path"/> is <c>null</c>.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="path"/> refers to a root folder.</exception>
        public ServerResponse PermanentDeleteItem(ServerPath path)
        {
            Guard.NotNull(path, "path");

            var request = new PermanentDeleteRequest(Configuration.BaseUri, path);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Restores a specified deleted file system entry.
        /// </summary>
        /// <param name="path">The path to file system entry.</param>
        /// <returns>
        /// A server response. Usually does not contain<see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="path"/> is <c>null</c>.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="path"/> refers to a root folder.</exception>
        public ServerResponse RestoreDeletedItem(ServerPath path)
        {
            Guard.NotNull(path, "path");

            var request = new RestoreDeletedRequest(Configuration.BaseUri, path);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Revokes permissions for the specified file system entry.
        /// </summary>
        /// <param name="path">The path to the file system entry.</param>
        /// <returns>
        /// A server response. Usually does not contain<see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="path"/> is <c>null</c>.
        /// </exception>
        public ServerResponse RevokePermission(ServerPath path)
        {
            Guard.NotNull(path, "path");

            var request = new RevokePermissionRequest(Configuration.BaseUri, path, null);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Revokes the specified permission level for the specified file system entry.
        /// </summary>
        /// <param name="path">The path to the file system entry.</param>
        /// <param name="granteeIdentity">The identity of the grantee.</param>
        /// <returns>
        /// A server response. Usually does not contain<see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="path"/> is <c>null</c>.
        /// </exception>
        public ServerResponse RevokePermission(ServerPath path, Identity granteeIdentity)
        {
            Guard.NotNull(path, "path");
            Guard.NotNull(granteeIdentity, "granteeIdentity");

            var request = new RevokePermissionRequest(Configuration.BaseUri, path, granteeIdentity);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Locks a file.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns>
        /// A server response. Usually does not contain<see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="path"/> is <c>null</c>.
        /// </exception>
        public ServerResponse LockFile(ServerPath path)
        {
            Guard.NotNull(path, "path");

            var request = new PutLockRequest(Configuration.BaseUri, path);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Unlocks a file.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns>
        /// A server response. Usually does not contain<see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="path"/> is <c>null</c>.
        /// </exception>
        public ServerResponse UnlockFile(ServerPath path)
        {
            Guard.NotNull(path, "path");

            var request = new DeleteLockRequest(Configuration.BaseUri, path);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Gets file lock info.
        /// </summary>
        /// <param name="serverPath">The path to the file.</param>
        /// <returns>Lock info.</returns>
        public ServerResponse<ServerFileLock> GetLockInfo(ServerPath serverPath)
        {
            Guard.NotNull(serverPath, "serverPath");

            var request = new GetLockInfoRequest(Configuration.BaseUri, serverPath);
            return ExecuteRequest<ServerFileLock>(request);
        }

        /// <summary>
        /// Creates an unlock request for the specified file.
        /// </summary>
        /// <param name="path">The path to the file to create unlock request for.</param>
        /// <param name="requesterIdentity"> The requester identity.</param>
        /// <returns>
        /// A server response. Usually does not contain<see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="path"/> is <c>null</c>.
        /// </exception>
        public ServerResponse PutUnlockRequest(ServerPath path, GuidIdentity requesterIdentity)
        {
            Guard.NotNull(path, "path");

            var request = new PutUnlockRequestRequest(Configuration.BaseUri, path, requesterIdentity);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Deletes an unlock request for the specified file.
        /// </summary>
        /// <param name="path">The path to the file to delete unlock request for.</param>
        /// <param name="requesterIdentity"> The requester identity.</param>
        /// <returns>
        /// A server response. Usually does not contain<see cref="ServerResponse.Data"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="path"/> is <c>null</c> or <paramref name="requesterIdentity"/> is <c>null</c>.
        /// </exception>
        public ServerResponse DeleteUnlockRequest(ServerPath path, GuidIdentity requesterIdentity)
        {
            Guard.NotNull(path, "path");
            Guard.NotNull(requesterIdentity, "requesterIdentity");

            var request = new DeleteUnlockRequestRequest(Configuration.BaseUri, path, requesterIdentity);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Gets unlock requests for all files locked by specified identity.
        /// </summary>
        /// <param name="lockerIdentity">The locker identity.</param>
        /// <returns>
        /// A server response containing unlock requests for all files locked by specified identity.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="lockerIdentity"/> is <c>null</c>.
        /// </exception>
        public ServerResponse<UnlockRequest[]> GetUnlockRequests(GuidIdentity lockerIdentity)
        {
            Guard.NotNull(lockerIdentity, "lockerIdentity");

            var request = new GetUnlockRequestsRequest(Configuration.BaseUri, lockerIdentity);
            return ExecuteRequest<UnlockRequest[]>(request);
        }

        /// <summary>
        /// Gets the newsfeed for the specified organization.
        /// </summary>
        /// <param name="query">The newsfeed query.</param>
        /// <returns>
        /// A server response containing the newsfeed for the specified organization.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="query"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// <paramref name="query.PageNumber"/> is lesser than 1.
        /// <paramref name="query.PageSize"/> is lesser than 1.
        /// </exception>
        public ServerResponse<QueryResults<ServerFileSpaceEvent>> GetNewsfeed(NewsfeedQuery query)
        {
            Guard.NotNull(query, "query");
            Guard.Requires(query.PageNumber > 0, "query", "query.PageNumber > 0");
            Guard.Requires(query.PageSize > 0, "query", "query.PageSize > 0");

            var request = new GetNewsfeedRequest(Configuration.BaseUri, query);
            return ExecuteRequest<QueryResults<ServerFileSpaceEvent>>(request);
        }

        /// <summary>
        /// Gets a user policy.
        /// </summary>
        /// <param name="identity">The user identity.</param>
        /// <returns>A user policy.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="identity"/> is <c>null</c>.</exception>
        public ServerResponse<UserPolicy> GetUserPolicy(GuidIdentity identity)
        {
            Guard.NotNull(identity, "identity");

            var request = new GetUserPolicyRequest(Configuration.BaseUri, identity);
            return ExecuteRequest<UserPolicy>(request);
        }

        /// <summary>
        /// Puts a tag on the item or folder. Creates a new tag in system if it is not exists.
        /// Note that tag can be assigned only to the PERSONAL/GRANTED file spaces.
        /// </summary>
        /// <param name="path">The path of the item or folder.</param>
        /// <param name="tag">The tag name.</param>
        /// <param name="organizationId">The organization identifier.</param>
        /// <returns>Server response</returns>
        public ServerResponse CreateTag(ServerPath path, string tag, long organizationId)
        {
            Guard.NotNull(path, "path");
            Guard.NotNullOrEmpty(tag, "tag");

            var request = new PutTagRequest(ConfigurationManager.MetadataServiceConfiguration.BaseUri, organizationId, path, tag);
            return ExecuteRequest<EmptyResponse>(request);
        }

        /// <summary>
        /// Deletes previously assigned tag to the specified file entry. Deletes tag from the system if the last reference to the tag was removed. 
        /// </summary>
        /// <param name="path">File system entry path.</param>
        /// <param name="tag">Tag to remove from file system entry</param>
        /// <param name="organizationId">The organization identifier.</param>
        /// <returns>Server response.</returns>
        public ServerResponse DeleteTag(ServerPath path, string tag, long organizationId)
        {
            Guard.NotNull(path, "path");
            Guard.NotNullOrEmpty(tag, "tag");

            var request = new DeleteTagRequest(ConfigurationManager.MetadataServiceConfiguration.BaseUri, organizationId, path, tag);
            return ExecuteRequest<EmptyResponse>(request);
        }

        #endregion
    }
}
