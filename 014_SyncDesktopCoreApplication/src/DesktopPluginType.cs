/*
 * Identifies which of two desktop plugins an IDesktopPluginManager call targets.
 */
namespace Sync.Desktop.Core.Application
{
    public enum DesktopPluginType
    {
        MicrosoftOfficePlugin,
        MicrosoftOutlookPlugin
    }
}
