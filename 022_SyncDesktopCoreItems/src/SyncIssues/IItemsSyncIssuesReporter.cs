/*
 * Takes a maximum safe items count through one setter method.
 */
namespace Sync.Desktop.Core.Items.SyncIssues
{
    public interface IItemsSyncIssuesReporter
    {
        void SetMaxSafeItemsCount(int value);
    }
}
