/*
 * Gives the wording for a sync issue's problem and for its solution.
 */
namespace Sync.Desktop.Core.Common.SyncIssues
{
    public interface ISyncIssueSolutionManager
    {
        string GetWordingForProblem(SyncIssueInfo problem);

        string GetSolutionWordingForProblem(SyncIssueInfo problem);
    }
}
