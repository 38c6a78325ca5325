/*
 * The tray executable for this edition is <application
 * folder>\<DesktopServiceTrayApplicationName>\<DesktopServiceTrayApplicationName>.exe.
 */
using System.IO;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Updater.Common.Impl {
    public class WindowsDesktopServiceApplicationInfoProvider : WindowsApplicationInfoProviderBase {
        protected override string GetTrayExePath() {
            return Path.Combine(GetApplicationFolderPath(), CommonResources.DesktopServiceTrayApplicationName, CommonResources.DesktopServiceTrayApplicationName + ".exe");
        }
    }
}
