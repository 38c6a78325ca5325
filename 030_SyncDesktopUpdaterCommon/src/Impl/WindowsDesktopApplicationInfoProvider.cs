/*
 * The tray executable for this edition is <application folder>\Tray\<ApplicationName>Tray.exe.
 */
using System.IO;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Updater.Common.Impl {
    public class WindowsDesktopApplicationInfoProvider : WindowsApplicationInfoProviderBase {
        protected override string GetTrayExePath() {
            return Path.Combine(GetApplicationFolderPath(), "Tray", CommonResources.ApplicationName + "Tray.exe");
        }
    }
}
