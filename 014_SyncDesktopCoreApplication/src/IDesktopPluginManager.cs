/*
 * Per-plugin queries and toggles keyed by DesktopPluginType. Enabled status and installed status
 * are separate queries, and each returns a bool.
 */
namespace Sync.Desktop.Core.Application
{
    public interface IDesktopPluginManager
    {
        bool GetDesktopPluginEnableStatus(DesktopPluginType desktopPluginType);
        bool GetDesktopPluginInstalledStatus(DesktopPluginType desktopPluginType);
        void EnableDesktopPlugin(DesktopPluginType desktopPluginType);
        void DisableDesktopPlugin(DesktopPluginType desktopPluginType);
    }
}
