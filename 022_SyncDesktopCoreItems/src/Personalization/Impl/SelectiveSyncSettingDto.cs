/*
 * Holds one SyncSettings row: server path, file-space path and whether sync is on.
 */
namespace Sync.Desktop.Core.Items.Personalization.Impl
{
    public sealed class SelectiveSyncSettingDto
    {
        public string ServerPath { get; set; }

        public string FileSpacePath { get; set; }

        public bool IsSyncEnabled { get; set; }
    }
}
