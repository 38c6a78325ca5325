/*
 * Base class for application info providers. It fixes the version lookup and leaves every path and
 * the tray start parameters to subclasses.
 */
using System;
using System.Reflection;

namespace Sync.Desktop.Updater.Common.Impl {
    public abstract class ApplicationInfoProviderBase : IApplicationInfoProvider {
        public abstract ProcessStartParameters TrayApplicationStartParameters { get; }
        public abstract string GetApplicationFolderPath();
        public abstract string GetUpdatesFolderPath();
        public abstract string GetTrayApplicationProcessNameWithoutExtension();
        public abstract string GetClientUpdateInfosStoragePath();
        public abstract string GetInstallerExtractionFolder();

        public Version GetApplicationVersion()
        {
            // GetExecutingAssembly returns the assembly holding this class, so this is this
            // library's version, not the host executable's.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
