/*
 * Supplies the paths, version and tray process details the updater needs. Platform-specific
 * subclasses decide the actual locations.
 */
using System;

namespace Sync.Desktop.Updater.Common {
    public interface IApplicationInfoProvider {
        ProcessStartParameters TrayApplicationStartParameters { get; }

        Version GetApplicationVersion();
        string GetApplicationFolderPath();
        string GetUpdatesFolderPath();
        string GetTrayApplicationProcessNameWithoutExtension();
        string GetClientUpdateInfosStoragePath();
        string GetInstallerExtractionFolder();
    }
}
