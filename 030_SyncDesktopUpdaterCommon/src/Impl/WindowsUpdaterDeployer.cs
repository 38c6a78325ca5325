/*
 * Starts the Windows updater from a fresh temporary copy of the application's Updater folder. It
 * deletes any earlier copy for the same command type, copies the folder into the temp location and
 * launches the updater executable hidden, passing the command's serialized command line. An early
 * exit of the new process is only logged.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Resources;
using Sync.Desktop.Updater.Common.Commands;

namespace Sync.Desktop.Updater.Common.Impl {
    public class WindowsUpdaterDeployer : IUpdaterDeployer {
        private readonly IApplicationInfoProvider applicationInfoProvider;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public WindowsUpdaterDeployer(IApplicationInfoProvider applicationInfoProvider) {
            Guard.NotNull(applicationInfoProvider, "applicationInfoProvider");

            this.applicationInfoProvider = applicationInfoProvider;
        }

        public void StartUpdaterFromTempFolder(UpdaterCommand updaterCommand) {
            Guard.NotNull(updaterCommand, "updaterCommand");

            Logger.Debug("Deploying updater to temp folder. Command: {0}", updaterCommand);

            var updaterProgramFolderPath = Path.Combine(applicationInfoProvider.GetApplicationFolderPath(), "Updater");

            // There is one temp folder per command type, for example
            // %TEMP%\<ApplicationName>\Updater-InstallUpdateCommand.
            var updaterTempFolderPath = Path.Combine(Path.GetTempPath(), CommonResources.ApplicationName, "Updater-" + updaterCommand.GetType().Name);

            // An earlier copy is removed so that the copy below meets no existing files.
            if (Directory.Exists(updaterTempFolderPath)) {
                Logger.Debug("Removing old updater from '{0}'", updaterTempFolderPath);

                Directory.Delete(updaterTempFolderPath, true);
            }

            Directory.CreateDirectory(updaterTempFolderPath);

            Logger.Debug("Updater directory in temp folder created: '{0}'", updaterTempFolderPath);

            // Copies the contents of the Updater folder into the temp folder, which already
            // exists.
            FileSystem.CopyDirectory(updaterProgramFolderPath, updaterTempFolderPath);

            Logger.Debug("Updater copied to temp folder.");

            // CreateNoWindow only works when UseShellExecute is false; both are set so that no
            // console window appears.
            var startInfo = new ProcessStartInfo {
                FileName = Path.Combine(updaterTempFolderPath, "Sync.Desktop.Windows.Updater.Application.exe"),
                Arguments = updaterCommand.GetCommandLine(),
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            Logger.Info("Starting proces '{0}' with args '{1}'", startInfo.FileName, startInfo.Arguments);

            using (var newProcess = Process.Start(startInfo)) {
                Logger.Info("Process started with ID: {0}", newProcess.Id);

                // Waits one second only to detect an instant crash. An exit in that window is
                // logged, not thrown, and the updater otherwise keeps running independently.
                if (newProcess.WaitForExit(1000)) {
                    Logger.Error("Process exited unexpectedly and too early. Exit code: {0}", newProcess.ExitCode);
                }
            }
        }
    }
}
