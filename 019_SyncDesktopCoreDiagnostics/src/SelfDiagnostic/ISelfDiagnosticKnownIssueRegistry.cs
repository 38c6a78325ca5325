/*
 * Looks up a known issue by its id.
 */
namespace Sync.Desktop.Core.Diagnostics.SelfDiagnostic
{
	public interface ISelfDiagnosticKnownIssueRegistry
	{
		ISelfDiagnosticKnownIssue GetKnownIssue(SelfDiagnosticKnownIssueId knownIssueId);
	}
}
