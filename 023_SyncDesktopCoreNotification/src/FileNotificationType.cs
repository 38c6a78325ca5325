/*
 * Distinguishes created from modified files, and is stored as the integer 0 or 1.
 */
namespace Sync.Desktop.Core.Notification
{
    public enum FileNotificationType
    {
        Created,

        Modified,
    }
}
