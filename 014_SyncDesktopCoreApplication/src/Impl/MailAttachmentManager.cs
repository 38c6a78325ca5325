/*
 * Creates server folders and starts uploads for mail-message attachments, all placed under a
 * per-user attachments folder derived from the current configuration's user ID. Folder creation
 * turns a subject into a bounded, unused folder name and returns that name. Starting an upload
 * first reuses an unfinished transfer for the same local file, server path and hash. Otherwise it
 * creates any missing parent folder and begins a new upload. Storage-layer transfer records are
 * converted to the application's FileTransferInfo, which has its own status enum.
 */
using System;
using System.Threading;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items.UnsupportedNames;
using Sync.Desktop.Core.Storage;
using NLog;
using FileTransferInfo = Sync.Desktop.Core.Application.Entities.FileTransferInfo;
using FileTransferStatus = Sync.Desktop.Core.Application.Entities.FileTransferStatus;

namespace Sync.Desktop.Core.Application.Impl
{
    public class MailAttachmentManager : IMailAttachmentManager
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        private const string NoSubject = "(no subject)";

        private readonly IConfigurationManager configurationManager;
        private readonly IFileManager serverFileManager;
        private readonly IFileTransferManager fileTransferManager;
        private readonly ISupportedPathsManager supportedPathsManager;

        public MailAttachmentManager(IConfigurationManager configurationManager, IFileManager serverFileManager, IFileTransferManager fileTransferManager, ISupportedPathsManager supportedPathsManager)
        {
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(serverFileManager, "serverFileManager");
            Guard.NotNull(fileTransferManager, "fileTransferManager");
            Guard.NotNull(supportedPathsManager, "supportedPathsManager");

            this.configurationManager = configurationManager;
            this.serverFileManager = serverFileManager;
            this.fileTransferManager = fileTransferManager;
            this.supportedPathsManager = supportedPathsManager;
        }

        public string CreateServerFolderForMailMessageAttachments(string subject)
        {
            Guard.NotNull(subject, "subject");

            var serverFolderPath = GetServerAttachmentsFolderPath();
            const int maxNameLength = 100;

            // Null is rejected above, but empty or whitespace-only subjects fall back to '(no
            // subject)'. Other subjects are trimmed at both ends.
            string validName = !string.IsNullOrWhiteSpace(subject) ? subject.Trim() : NoSubject;
            // A 120-character subject keeps its first 100 characters. Trailing whitespace exposed
            // by the cut is trimmed again, so the result can be shorter than 100.
            if (validName.Length > maxNameLength)
            {
                validName = validName.Substring(0, maxNameLength);
                validName = validName.TrimEnd();
            }

            // The name is first adjusted to a supported path, then replaced by the name the server
            // file manager reports as available for a folder there. That final name is used both
            // to create the folder and as the return value.
            var supportedPath = this.supportedPathsManager.GetFixedPath<ServerPath>(serverFolderPath.Append(validName));
            validName = this.serverFileManager.GetAvailableName(supportedPath, FileSystemEntryType.Folder);

            var folderPath = serverFolderPath.Append(validName);
            Logger.Info("Creating server folder: '{0}'.", folderPath);
            this.serverFileManager.CreateFolder(folderPath, serverFolderPath);

            // Only the folder name is returned, not the full server path.
            return validName;
        }

        public FileTransferInfo BeginUploadMailAttachment(LocalPath localFilePath, string serverPath, long size, FileHash hash, DateTime lastModifiedDate)
        {
            Guard.NotNull(localFilePath, "localFilePath");
            Guard.NotNullOrEmpty(serverPath, "serverPath");

            var serverAttachmentsFolderPath = GetServerAttachmentsFolderPath();
            // serverPath is treated as relative to the per-user attachments folder. Its parent is
            // the folder created on demand below.
            var serverFilePath = serverAttachmentsFolderPath.Append(serverPath);
            var serverParentFolderPath = serverFilePath.Parent;

            var fileTransferInfo = this.fileTransferManager.FindFileTransfer(transfer => transfer.Parameters is FileUploadParameters
                && transfer.Parameters.LocalPath == localFilePath
                && transfer.Parameters.ServerPath == serverFilePath
                && transfer.Parameters.Hash == hash);
            // An existing matching transfer that has not completed is returned as it is, so a
            // repeated call does not start a duplicate upload. A completed match, or no match at
            // all, falls through to a fresh upload.
            if (fileTransferInfo != null && fileTransferInfo.Status != Storage.FileTransferStatus.Completed)
            {
                return ConvertFileTransferInfo(fileTransferInfo);
            }

            if (!this.serverFileManager.FolderExists(serverParentFolderPath))
            {
                Logger.Info("Creating server folder: '{0}'.", serverParentFolderPath);
                this.serverFileManager.CreateFolder(serverParentFolderPath, serverAttachmentsFolderPath);
            }

            Logger.Info("Uploading attachment: '{0}'.", serverParentFolderPath);

            var uploadParameters = new FileUploadParameters(serverFilePath, localFilePath, size, hash, false, serverAttachmentsFolderPath, lastModifiedDate, null);
            // Because CancellationToken.None is passed, this upload cannot be cancelled through
            // this call.
            return ConvertFileTransferInfo(this.fileTransferManager.BeginUploadFile(uploadParameters, CancellationToken.None, null));
        }

        /// <summary>
        /// A one-to-one translation between the storage and application status enums. Any value
        /// outside the seven handled cases throws ArgumentException. The ID and target path are
        /// converted to strings.
        /// </summary>
        private static FileTransferInfo ConvertFileTransferInfo(Storage.FileTransferInfo fileTransferInfo)
        {
            FileTransferStatus fileTransferStatus;
            switch (fileTransferInfo.Status)
            {
                case Storage.FileTransferStatus.NotStarted:
                    fileTransferStatus = FileTransferStatus.NotStarted;
                    break;
                case Storage.FileTransferStatus.WaitingForAvailableTransfer:
                    fileTransferStatus = FileTransferStatus.WaitingForAvailableTransfer;
                    break;
                case Storage.FileTransferStatus.Preparing:
                    fileTransferStatus = FileTransferStatus.Preparing;
                    break;
                case Storage.FileTransferStatus.InProgress:
                    fileTransferStatus = FileTransferStatus.InProgress;
                    break;
                case Storage.FileTransferStatus.Completed:
                    fileTransferStatus = FileTransferStatus.Completed;
                    break;
                case Storage.FileTransferStatus.Failed:
                    fileTransferStatus = FileTransferStatus.Failed;
                    break;
                case Storage.FileTransferStatus.Canceled:
                    fileTransferStatus = FileTransferStatus.Canceled;
                    break;
                default:
                    throw new ArgumentException("Invalid file transfer status.");
            }

            return new FileTransferInfo
                       {
                           ID = fileTransferInfo.ID.ToString(),
                           TargetPath = fileTransferInfo.Parameters.TargetPath.ToString(),
                           ProgressPercentage = fileTransferInfo.ProgressPercentage,
                           Status = fileTransferStatus
                       };
        }

        /// <summary>
        /// Read from the current configuration on every call, so it follows whichever user is
        /// configured at that moment.
        /// </summary>
        private ServerPath GetServerAttachmentsFolderPath()
        {
            return ServerPath.CreateAttachmentsFolderPath(this.configurationManager.CurrentConfiguration.User.UserID);
        }
    }
}
