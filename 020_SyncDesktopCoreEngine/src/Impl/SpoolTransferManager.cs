using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Engine.Impl.Spooling;
using System;

namespace Sync.Desktop.Core.Engine.Impl
{
    /// <summary>
    /// SpoolTransferManager send file to/from server
    /// </summary>
    public sealed class SpoolTransferManager : ISpoolTransferManager
    {
        private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Time service
        /// </summary>
        private readonly ITimeService timeService;

        /// <summary>
        /// Spool manager
        /// </summary>
        private readonly ISpoolManager spoolManager;

        /// <summary>
        /// UploadSpoolDirectoryLocator instance.
        /// </summary>
        private readonly ISpoolFolderLocator spoolFolderLocator;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpoolTransferManager" /> class.
        /// </summary>
        /// <param name="timeService">timeService instance.</param>
        /// <param name="spoolFolderLocator">The spool folder locator.</param>
        /// <param name="spoolManager">spoolManager instance.</param>
        /// <exception cref="System.ArgumentNullException">If argument is null</exception>
        public SpoolTransferManager(
            ITimeService timeService,
            ISpoolFolderLocator spoolFolderLocator,
            ISpoolManager spoolManager)
        {
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(spoolManager, "spoolManager");
            Guard.NotNull(spoolFolderLocator, "spoolFolderLocator");

            this.timeService = timeService;
            this.spoolManager = spoolManager;
            this.spoolFolderLocator = spoolFolderLocator;
        }

        /// <summary>
        /// Starts the download of file to spool.
        /// </summary>
        /// <param name="fileID">The file ID.</param>
        /// <param name="transferType">Type of the transfer.</param>
        /// <param name="fileHash">The file hash.</param>
        /// <param name="filePath">The file path.</param>
        /// <returns>
        /// SpoolTransfer instance.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"> If filePath is null</exception>
        public SpoolTransfer BeginSpoolTransfer(Guid fileID, FileTransferType transferType, FileHash fileHash, LocalPath filePath)
        {
            Guard.NotNull(filePath, "filePath");

            var spoolFolderPath = spoolFolderLocator.GetSpoolFolderByPath(filePath);
            var spoolFileInfo = spoolManager.EnsureSpoolFileInfo(fileID, transferType, fileHash, spoolFolderPath);
            var spoolTransfer = new SpoolTransfer(timeService, spoolManager, spoolFileInfo);

            return spoolTransfer;
        }

        /// <summary>
        /// Finish spool transfer process
        /// </summary>
        /// <param name="spoolTransfer">The spool transfer.</param>
        /// <param name="deleteSpoolFile">if set to <c>true</c> [delete spool file].</param>
        public void FinishSpoolTransfer(SpoolTransfer spoolTransfer, bool deleteSpoolFile)
        {
            Guard.NotNull(spoolTransfer, "spoolTransfer");

            if (deleteSpoolFile)
            {
                TryDeleteSpoolFile(spoolTransfer.SpoolFileInfo.FileID);
            }
        }

        /// <summary>
        /// Tries to delete spool file.
        /// </summary>
        /// <param name="fileId">The file id.</param>
        /// <returns></returns>
        private bool TryDeleteSpoolFile(Guid fileId)
        {
            try
            {
                this.spoolManager.DeleteSpoolFile(fileId);
                return true;
            }
            catch (Exception exception)
            {
                Logger.WarnException(exception, "Cannot delete spool file {0}.", fileId);
            }

            return false;
        }
    }
}
