/*
 * Outcome of one handler run: whether the issue was found and whether it was resolved.
 */
namespace Sync.Desktop.Core.Diagnostics.SelfDiagnostic
{
	public sealed class SelfDiagnosticScanIssueResult
	{
		public SelfDiagnosticScanIssueResult(bool isIssueDetected, bool isIssueResolved)
		{
			IsIssueDetected = isIssueDetected;
			IsIssueResolved = isIssueResolved;
		}

		public bool IsIssueDetected { get; private set; }

		public bool IsIssueResolved { get; private set; }
	}
}
