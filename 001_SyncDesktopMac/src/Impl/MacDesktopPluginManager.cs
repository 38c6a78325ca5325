using System;
using Sync.Desktop.Core.Application;

namespace Sync.Desktop.Mac.Impl
{
    /// <summary>
    /// The desktop plug-ins (for the office and mail programs) are not part of the Mac application:
    /// none is installed or enabled, and none can be enabled or disabled.
    /// </summary>
    public class MacDesktopPluginManager : IDesktopPluginManager
    {
        public bool GetDesktopPluginEnableStatus(DesktopPluginType desktopPluginType)
        {
            return false;
        }

        public bool GetDesktopPluginInstalledStatus(DesktopPluginType desktopPluginType)
        {
            return false;
        }

        public void EnableDesktopPlugin(DesktopPluginType desktopPluginType)
        {
            throw new NotSupportedException(string.Format("Desktop plug-in {0} is not installed.", desktopPluginType));
        }

        public void DisableDesktopPlugin(DesktopPluginType desktopPluginType)
        {
            throw new NotSupportedException(string.Format("Desktop plug-in {0} is not installed.", desktopPluginType));
        }
    }
}
