/*
 * The tray executable for this edition is <application
 * folder>\ManagementUI\<ApplicationName>Tray.exe.
 */
using System.IO;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Updater.Common.Impl {
    public class WindowsFileServerApplicationInfoProvider : WindowsApplicationInfoProviderBase {
        protected override string GetTrayExePath() {
            return Path.Combine(GetApplicationFolderPath(), "ManagementUI", CommonResources.ApplicationName + "Tray.exe");
        }
    }
}
