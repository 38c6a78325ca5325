/*
 * Windows paths for the application. The program folder is <Program Files>\<ApplicationName>;
 * updater data lives under the machine-wide CommonApplicationData folder; installers are extracted
 * into the user's temp folder. Subclasses name only the tray executable, from which the start
 * parameters and process name are derived.
 */
using System;
using System.IO;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Updater.Common.Impl {
    public abstract class WindowsApplicationInfoProviderBase : ApplicationInfoProviderBase {
        public override ProcessStartParameters TrayApplicationStartParameters {
            get { return new ProcessStartParameters(GetTrayExePath()); }
        }

        public override string GetApplicationFolderPath() {
            // ProgramW6432 names the 64-bit Program Files folder even in a 32-bit process. When it
            // is unset, the process's own ProgramFiles folder is used.
            var programFilesPath = Environment.GetEnvironmentVariable("ProgramW6432");

            if (string.IsNullOrEmpty(programFilesPath)) {
                programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }

            return Path.Combine(programFilesPath, CommonResources.ApplicationName);
        }

        public override string GetUpdatesFolderPath() {
            // CommonApplicationData is shared by all users, so each account sees the same updates
            // folder.
            var applicationLocalAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CommonResources.ApplicationName);

            return Path.Combine(applicationLocalAppDataPath, "Updater");
        }

        public override string GetTrayApplicationProcessNameWithoutExtension() {
            return Path.GetFileNameWithoutExtension(GetTrayExePath());
        }

        public override string GetClientUpdateInfosStoragePath() {
            var applicationLocalAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CommonResources.ApplicationName);

            // Client registrations live in a Clients subfolder of the same Updater folder used by
            // GetUpdatesFolderPath.
            return Path.Combine(applicationLocalAppDataPath, "Updater", "Clients");
        }

        public override string GetInstallerExtractionFolder() {
            return Path.Combine(Path.GetTempPath(), CommonResources.ApplicationName + "Extraction");
        }

        /// <summary>
        /// The result must be a full path to the tray .exe; its file name without extension is used
        /// as the process name.
        /// </summary>
        protected abstract string GetTrayExePath();
    }
}
