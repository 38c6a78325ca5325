/*
 * Repeated or one-time issue category; RepeatedIssues is an alias of Repeated.
 */
namespace Sync.Desktop.Core.Common.SyncIssues
{
    public enum SyncIssueCategory
    {
        None = 0,
        Repeated = 1,
        OneTime = 2,
        RepeatedIssues = Repeated
    }
}
