using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Diagnostics.SelfDiagnostic
{
	/// <summary>
	/// A known issue that a scan detected, and whether the scan fixed it.
	/// </summary>
	public sealed class SelfDiagnosticScanIssue
	{
		public SelfDiagnosticScanIssue(SelfDiagnosticKnownIssueId knownIssueId, bool isFixed)
		{
			Guard.NotNull(knownIssueId, "knownIssueId");

			KnownIssueId = knownIssueId;
			IsFixed = isFixed;
		}

		public SelfDiagnosticKnownIssueId KnownIssueId { get; private set; }

		public bool IsFixed { get; private set; }
	}
}
