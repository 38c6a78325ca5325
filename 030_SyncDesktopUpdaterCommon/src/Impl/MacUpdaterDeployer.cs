/*
 * Starts the updater on macOS from a fresh temporary copy of its app bundle. The bundle is taken
 * from the application's Contents/Resources folder and copied with /bin/cp into a temp folder
 * named after the command type. The bundle's executable is then launched with the command's
 * serialized command line. Copy failures throw, while an early exit of the started process is only
 * logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Resources;
using Sync.Desktop.Updater.Common.Commands;

namespace Sync.Desktop.Updater.Common.Impl {
    public class MacUpdaterDeployer : IUpdaterDeployer {
        private readonly IApplicationInfoProvider applicationInfoProvider;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public MacUpdaterDeployer(IApplicationInfoProvider applicationInfoProvider) {
            Guard.NotNull(applicationInfoProvider, "applicationInfoProvider");

            this.applicationInfoProvider = applicationInfoProvider;
        }

        public void StartUpdaterFromTempFolder(UpdaterCommand updaterCommand) {
            Guard.NotNull(updaterCommand, "updaterCommand");

            Logger.Debug("Deploying updater to temp folder. Command: {0}", updaterCommand);

            // The bundle is named <ApplicationName>-Updater.app and sits under Contents/Resources
            // of the application folder.
            var updaterFolderName = CommonResources.ApplicationName + "-Updater.app";
            var updaterProgramFolderPath = Path.Combine(applicationInfoProvider.GetApplicationFolderPath(), "Contents", "Resources", updaterFolderName);

            // There is one temp folder per command type, for example
            // <temp>/<ApplicationName>/Updater-InstallUpdateCommand.
            var updaterTempFolderPath = Path.Combine(Path.GetTempPath(), CommonResources.ApplicationName, "Updater-" + updaterCommand.GetType().Name);

            // An old copy is deleted first so that cp writes into an empty place and no stale
            // files survive.
            if (Directory.Exists(updaterTempFolderPath)) {
                Logger.Debug("Removing old updater from '{0}'", updaterTempFolderPath);

                Directory.Delete(updaterTempFolderPath, true);
            }

            Directory.CreateDirectory(updaterTempFolderPath);

            Logger.Debug("Updater directory in temp folder created: '{0}'", updaterTempFolderPath);

            var updaterTempDestinationPath = Path.Combine(updaterTempFolderPath, updaterFolderName);
            // -rp copies the bundle recursively and keeps file modes and times. The paths are
            // quoted so that spaces survive argument splitting.
            using (var process = Process.Start("/bin/cp", String.Format("-rp \"{0}\" \"{1}\"", updaterProgramFolderPath, updaterTempDestinationPath))) {

            // The copy may take at most 60 seconds. Kill can throw InvalidOperationException if
            // the process has already exited; that is ignored and the timeout error is still
            // raised.
            if (!process.WaitForExit(60000)) {
                try { process.Kill(); } catch (InvalidOperationException) { }
                throw new InvalidOperationException("Failed to copy updater to temp folder in time.");
            }
            if (process.ExitCode != 0) {
                // The cp exit code also becomes the exception's HResult.
                throw new IOException("Failed to copy updater to temp folder. Error code: " + process.ExitCode, process.ExitCode);
            }
            }

            Logger.Debug("Updater copied to temp folder.");

            var startInfo = new ProcessStartInfo {
                FileName = String.Format("{0}/Contents/MacOS/{1}-Updater", updaterTempDestinationPath, CommonResources.ApplicationName),
                Arguments = updaterCommand.GetCommandLine()
            };

            Logger.Info("Starting proces '{0}' with args '{1}'", startInfo.FileName, startInfo.Arguments);

            using (var newProcess = Process.Start(startInfo)) {
                Logger.Info("Process started with ID: {0}", newProcess.Id);

                // Waits one second only to detect an instant crash. An exit in that window is
                // logged, not thrown, and the method returns without waiting further.
                if (newProcess.WaitForExit(1000))
                {
                    Logger.Error("Process exited unexpectedly and too early. Exit code: {0}", newProcess.ExitCode);
                }
            }
        }
    }
}
