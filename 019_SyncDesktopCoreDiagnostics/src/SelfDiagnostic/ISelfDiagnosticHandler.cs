namespace Sync.Desktop.Core.Diagnostics.SelfDiagnostic
{
	public interface ISelfDiagnosticHandler
	{
		/// <summary>
		/// Looks for the issue and, when auto recovery is enabled, fixes it.
		/// </summary>
		SelfDiagnosticScanIssueResult Run(bool enableAutoRecovery);
	}
}
