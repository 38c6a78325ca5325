/*
 * Supplies the macOS paths and launch settings that the updater base class asks for. The bundle is
 * expected under /Applications, and the update and client-info folders share the machine-wide
 * /Library/Application Support/<name> root. The tray app is launched through /usr/bin/open. Every
 * path is built from CommonResources.ApplicationName.
 */
using System.IO;
using Sync.Desktop.Resources;
using Sync.Desktop.Updater.Common;
using Sync.Desktop.Updater.Common.Impl;

namespace Sync.Desktop.Mac.Common
{
    public class MacApplicationInfoProvider : ApplicationInfoProviderBase
    {
        public override ProcessStartParameters TrayApplicationStartParameters
        {
            get
            {
                // Asks open to launch the bundle by its full path, e.g. "-a
                // /Applications/App.app".
                return new ProcessStartParameters("/usr/bin/open",
                    string.Format("-a {0}", GetApplicationFolderPath()));
            }
        }

        public override string GetApplicationFolderPath()
        {
            // For an application name "App" this yields "/Applications/App.app".
            return string.Format("/Applications/{0}.app", CommonResources.ApplicationName);
        }

        public override string GetUpdatesFolderPath()
        {
            // Yields "/Library/Application Support/<name>/Updates".
            return Path.Combine(GetDefaultCommonApplicationDataPath(),
                CommonResources.ApplicationName, "Updates"
                );
        }

        public override string GetTrayApplicationProcessNameWithoutExtension()
        {
            return CommonResources.ApplicationName;
        }

        public override string GetInstallerExtractionFolder()
        {
            //Do not extract
            return null;
        }

        public override string GetClientUpdateInfosStoragePath()
        {
            return Path.Combine(GetDefaultCommonApplicationDataPath(),
                CommonResources.ApplicationName, "Clients"
                );

        }

        /// <summary>
        /// Uses the system-wide /Library folder, so every user on the machine shares these folders.
        /// </summary>
        private string GetDefaultCommonApplicationDataPath()
        {
            return Path.Combine("/Library",  "Application Support");
        }
    }
}
