/*
 * Whether a registry setting applies to the current user or to all users.
 */
namespace Sync.Desktop.Core.Common.Settings
{
    public enum RegistrySettingScope
    {
        CurrentUser,
        AllUsers
    }
}
