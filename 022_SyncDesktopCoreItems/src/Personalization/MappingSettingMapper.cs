/*
 * Projects an internal Mapping entity onto the public MappingSetting, copying its local, server
 * and file space paths and its state.
 */
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items.Personalization
{
    public static class MappingSettingMapper
    {
        internal static MappingSetting ToMappingSetting(this Mapping mapping)
        {
            return new MappingSetting(
                mapping.LocalPath,
                mapping.ServerPath,
                mapping.FileSpacePath,
                mapping.MappingState);
        }
    }
}
