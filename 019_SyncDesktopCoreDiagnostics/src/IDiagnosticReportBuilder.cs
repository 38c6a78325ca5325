/*
 * Contract for collecting providers and then building the report archive. Build honors
 * cancellation and returns the archive's path, ID and size.
 */
using System.Threading;

namespace Sync.Desktop.Core.Diagnostics
{
	public interface IDiagnosticReportBuilder
	{
		IDiagnosticReportBuilder AddDiagnosticProvider(IDiagnosticProvider diagnosticProvider);

		DiagnosticReportFileInfo Build(string markerTag, CancellationToken cancellationToken);
	}
}
