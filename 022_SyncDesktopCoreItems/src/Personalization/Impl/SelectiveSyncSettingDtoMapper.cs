/*
 * Converts selective sync settings to and from their DTO form, storing the state as a single
 * IsSyncEnabled flag.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items.Personalization.Impl
{
    internal static class SelectiveSyncSettingDtoMapper
    {
        public static SelectiveSyncSettingDto ToDto(this SelectiveSyncSetting source)
        {
            return new SelectiveSyncSettingDto()
            {
                ServerPath = source.ServerPath.ToString(),
                FileSpacePath = source.FileSpacePath.ToString(),
                IsSyncEnabled = source.SelectiveSyncState == SelectiveSyncState.Enabled
            };
        }

        public static SelectiveSyncSetting ToEntity(this SelectiveSyncSettingDto source)
        {
            return new SelectiveSyncSetting(
                new ServerPath(source.ServerPath),
                new ServerPath(source.FileSpacePath),
                source.IsSyncEnabled ? SelectiveSyncState.Enabled : SelectiveSyncState.Disabled);
        }
    }
}
