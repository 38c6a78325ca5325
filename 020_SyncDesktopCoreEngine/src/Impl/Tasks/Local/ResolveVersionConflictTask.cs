/*
 * Keeps the local copy of a file that is in version conflict by saving it under a separate
 * conflict file name. It first checks that the file can be read and written, then copies it into a
 * hidden temp file in the same folder. Holding a read lock on the item manager, it picks a free
 * conflict name, renames the temp file to it and makes it visible. It then tells the item manager
 * the conflict is resolved and queues indexing of the conflict file. The temp file is deleted in a
 * finally block if it still exists, for example when the rename failed.
 */
#region Using Directives

using System;
using System.IO;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Threading;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.StateMachine;

#endregion

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
    public class ResolveVersionConflictTask : LocalItemTask<IFile, FileDto>
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        private readonly IFileSystemEntryFilter fileSystemEntryFilter;
        private readonly ITimeService timeService;
        private readonly IAwaiter awaiter;
        private readonly IConfigurationManager configurationManager;

        /// <summary>
        /// Wait between attempts at a free conflict name in GetConflictFilePath; each wait goes
        /// through the awaiter and honours the task's cancellation token.
        /// </summary>
        private static readonly TimeSpan GetNextNameDelay = TimeSpan.FromMilliseconds(100);
        private static readonly string IgnoredPrefix = "~$";

        public ResolveVersionConflictTask(FileDto file, ItemState itemState, IItemManager itemManager, 
            IFileSystem fileSystem, IFileSystemEntryFilter fileSystemEntryFilter, ITimeService timeService, 
            IAwaiter awaiter, IConfigurationManager configurationManager)
            : base(ClassLogger, file, itemState, itemManager, fileSystem)
        {
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(awaiter, "awaiter");
            Guard.NotNull(configurationManager, "configurationManager");

            this.fileSystemEntryFilter = fileSystemEntryFilter;
            this.timeService = timeService;
            this.awaiter = awaiter;
            this.configurationManager = configurationManager;

            ActivityCompletionTime = ActivityCompletionTime.Immediate;
        }

        /// <summary>
        /// Set to the local version's hash at the start of ProcessItem, before any copy, so it
        /// holds that value even when the task later fails.
        /// </summary>
        public FileHash ExpectedHashOnSuccessfullCompletion { get; protected set; }

        protected override void ProcessItem()
        {
            CheckLocalFileAccess();

            LocalPath originalFileLocalPath = ItemToProcess.PathMapping.LocalPath;
            ExpectedHashOnSuccessfullCompletion = ItemToProcess.LocalVersion.Metadata.Hash;
            LocalPath tempFilePath = null;

            try
            {
                // A new GUID per run keeps the temp name unique. CreateNew in the copy step would
                // throw if a file with that name already existed.
                string copyName = IgnoredPrefix + Guid.NewGuid();
                tempFilePath = originalFileLocalPath.ReplaceLastSegment(copyName);
                CopyLocalFileToTempFile(tempFilePath);

                using (ItemManager.AcquireLock(LockMode.Read))
                {
                    LocalPath conflictFilePath = GetConflictFilePath();
                    Logger.Info("Conflict file path: '{0}'.", conflictFilePath);

                    // The rename stays in the same folder, so only the last segment changes. Once
                    // it succeeds the temp path no longer exists, and the finally block has
                    // nothing to delete.
                    FileSystem.RenameFile(tempFilePath, conflictFilePath.Name);
                    // Clears the Hidden attribute set on the temp file during the copy, so the
                    // conflict file shows up as a normal file.
                    FileSystem.SetFileAttributes(conflictFilePath, FileAttributes.Normal);

                    // The item manager is told about the hash of the copied content, the same
                    // value stored in ExpectedHashOnSuccessfullCompletion.
                    ItemManager.ResolveVersionConflict(ItemToProcess.ID, ItemToProcess.LocalVersion.Metadata.Hash);

                    IndexingRequest = new LocalIndexingRequest(new LocalItemKey(conflictFilePath, FileSystemEntryType.File), null);
                }
            }
            finally
            {
                if (tempFilePath != null && FileSystem.FileExists(tempFilePath))
                {
                    FileSystem.DeleteFile(tempFilePath, false);
                }
            }
        }

        /// <summary>
        /// Exceptions that GetCategory classifies as External are logged at Warn; all others use
        /// the base class level.
        /// </summary>
        protected override LogLevel GetExceptionLogLevel(Exception e)
        {
            if (e.GetCategory() == ExceptionCategory.External)
            {
                return LogLevel.Warn;
            }

            return base.GetExceptionLogLevel(e);
        }

        private void CheckLocalFileAccess()
        {
            LocalPath originalFileLocalPath = ItemToProcess.PathMapping.LocalPath;

            // Attributes are reset to Normal before the access check, so a read-only flag does not
            // by itself cause the check to fail.
            FileSystem.SetFileAttributes(originalFileLocalPath, System.IO.FileAttributes.Normal);

            if (!FileSystem.CanReadWriteFile(originalFileLocalPath))
            {
                throw new IOException(string.Format("Access to file '{0}' is denied.", originalFileLocalPath));
            }
        }

        private void CopyLocalFileToTempFile(LocalPath tempFilePath)
        {
            const FileMode openFileMode = FileMode.Open;
            const FileAccess openFileAccess = FileAccess.Read;
            // Other processes may still read or delete the original while it is copied, but they
            // cannot write to it.
            const FileShare openFileShare = FileShare.Read | FileShare.Delete;
            
            const FileMode createTempFileMode = FileMode.CreateNew;
            const FileAccess createTempFileAccess = FileAccess.Write;
            // The temp file is opened exclusively and CreateNew throws if it exists, so an
            // existing file is never overwritten.
            const FileShare createTempFileShare = FileShare.None;

            LocalPath originalFileLocalPath = ItemToProcess.PathMapping.LocalPath;

            using (Stream inputStream = 
                FileSystem.OpenFile(originalFileLocalPath, openFileMode, openFileAccess, openFileShare))
            using (Stream tempOutputStream =
                FileSystem.OpenFile(tempFilePath, createTempFileMode, createTempFileAccess, createTempFileShare))
            {
                // The attribute is set while the stream is open, so the temp file is hidden for
                // the whole copy.
                FileSystem.SetFileAttributes(tempFilePath, FileAttributes.Hidden);

                inputStream.CopyTo(tempOutputStream);
            }
        }

        private LocalPath GetConflictFilePath()
        {
            LocalPath originalFileLocalPath = ItemToProcess.PathMapping.LocalPath;

            // The helper builds the candidate name from the original name, the current local time
            // and the configured user display name.
            string conflictSuffix = ConflictFileNameHelper.GetConflictFileName(originalFileLocalPath.Name, DateTime.Now,
                                                                               configurationManager
                                                                                   .CurrentConfiguration.User.DisplayName);
            LocalPath conflictFilePath = originalFileLocalPath.ReplaceLastSegment(conflictSuffix);
            // Any existing entry, file or folder, forces another name. Each retry asks the item
            // manager for the next available path and then waits, so a long run of taken names can
            // be stopped by cancellation.
            while (FileSystem.FileSystemEntryExists(conflictFilePath))
            {
                conflictFilePath = ItemManager.GetNextAvailablePath(conflictFilePath, FileSystemEntryType.File);
                awaiter.Await(GetNextNameDelay, timeService, CancellationToken);
            }

            return conflictFilePath;
        }
    }
}
