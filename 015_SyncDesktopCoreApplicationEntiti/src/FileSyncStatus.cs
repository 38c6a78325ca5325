/*
 * Per-file sync status values.
 */
namespace Sync.Desktop.Core.Application.Entities
{
    public enum FileSyncStatus
    {
        /// <summary>
        /// Numbering starts at one, so a zero default matches no named member.
        /// </summary>
        NotSyncable = 1,
        NeedSync,
        Syncing,
        Synced,
        VersionConflict,
        NameConflict,
        IsIgnored,
        NotSynced,
        Ignored,
        Unknown
    }
}
