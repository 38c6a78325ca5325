/*
 * Mac file-system helper that creates missing directories and grants write permission to all users
 * by running chmod a+w as a child process. It waits up to 30 seconds for chmod and throws
 * InvalidOperationException on timeout or a nonzero exit code.
 */
using NLog;
using Sync.Desktop.Updater.Helpers.Setup;
using System;
using System.Diagnostics;
using System.IO;

namespace Sync.Desktop.Mac.Updater.Impl
{
    public class MacFileSystemHelper : IFileSystemHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Wait limit in milliseconds for the chmod process.
        /// </summary>
        private static int permissionSettingTimeout = 30 * 1000;

        public MacFileSystemHelper()
        {
        }

        public void EnsureDirectoryExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public void AddDirectoryWritePermissionsToEveryone(string path)
        {
            if (Directory.Exists(path))
            {
				// Backslashes are doubled before quotes are escaped, because reversing the order
				// would double the backslashes added for the quotes; for example a"b becomes a\"b
				// inside the quoted argument.
				var escapedPath = path.Replace("\\", "\\\\").Replace("\"", "\\\"");
				using (var process = new Process())
				{
				process.StartInfo.FileName = "chmod";
				process.StartInfo.Arguments = string.Format("a+w \"{0}\"", escapedPath);
				process.Start();

				if (!process.WaitForExit(permissionSettingTimeout))
				{
					// An InvalidOperationException from Kill is swallowed so that the timeout
					// exception below is still thrown.
					try { process.Kill(); } catch (InvalidOperationException) { }
					Logger.Fatal("Failed to wait ");
					throw new InvalidOperationException(String.Format("Timeout for setting directory permissions for {0}", path));
				}

				// ExitCode is read only after WaitForExit has confirmed the process ended.
				if (process.ExitCode != 0)
				{
					Logger.Fatal("Failed to set permissions to client update data storage folder {0}. Shell process exited with code {1}", path, process.ExitCode);
					throw new InvalidOperationException(String.Format("Failed to set directory permissions for {0}", path));
				}
				}
            }
        }

        public void SetDirectoryWritePermissionsToCurrentUserOnly(string path)
        {
        }
    }
}
