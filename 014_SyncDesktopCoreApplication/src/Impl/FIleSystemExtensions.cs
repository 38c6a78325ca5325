/*
 * Deletes a folder or file through IFileSystem with a bounded number of attempts, sleeping between
 * attempts and logging each failure at debug level. Both methods return true on the first
 * successful attempt and false once maxDeleteAttempts are used up; with zero or fewer attempts
 * they return false without trying.
 */
using System;
using System.Threading;

using Sync.Desktop.Core.Common.IO;

using NLog;

using NLogLogger = NLog.Logger;

namespace Sync.Desktop.Core.Application.Impl
{
    public static class FIleSystemExtensions
    {
        private static readonly NLogLogger Logger = LogManager.GetCurrentClassLogger();

        public static bool TryDeleteFolderWithSeveralAttempts(this IFileSystem fileSystem, string path, int maxDeleteAttempts, TimeSpan deleteAttemptInterval)
        {
            for (var attemptCount = 1; attemptCount <= maxDeleteAttempts; attemptCount++)
            {
                try
                {
                    // A false result and an exception both count as a failed attempt. The sleep
                    // follows every failure, including the last, so three attempts at 500 ms sleep
                    // up to 1.5 s.
                    if (fileSystem.TryDeleteFolder(path))
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, "Failed to delete folder '{0}'. Attempt: {1}", path, attemptCount);
                }

                Thread.Sleep(deleteAttemptInterval);
            }

            return false;
        }

        public static bool TryDeleteFileWithSeveralAttempts(this IFileSystem fileSystem, string path, int maxDeleteAttempts, TimeSpan deleteAttemptInterval)
        {
            for (var attemptCount = 1; attemptCount <= maxDeleteAttempts; attemptCount++)
            {
                try
                {
                    // A normal return counts as success; only an exception leads to the sleep and
                    // another attempt.
                    fileSystem.DeleteFile(path, false);
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, "Failed to delete file '{0}'. Attempt: {1}", path, attemptCount);
                    Thread.Sleep(deleteAttemptInterval);
                }
            }

            return false;
        }
    }
}
