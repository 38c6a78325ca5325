/*
 * A plain string-and-enum form of MappingSetting that MappingSettingDtoMapper converts to and
 * from.
 */
namespace Sync.Desktop.Core.Items.Personalization.Impl
{
    public sealed class MappingSettingDto
    {
        public string ServerPath { get; set; }

        public string FileSpacePath { get; set; }

        public string LocalPath { get; set; }

        public MappingSettingStateDto MappingState { get; set; }
    }
}
