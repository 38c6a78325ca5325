/*
 * Runs a scan over the listed known issues, optionally auto-recovering.
 */
namespace Sync.Desktop.Core.Diagnostics.SelfDiagnostic
{
	public interface ISelfDiagnosticService
	{
		SelfDiagnosticScanResult RunDiagnosticScan(SelfDiagnosticKnownIssueId[] knownIssueIds, bool enableAutoRecovery);
	}
}
