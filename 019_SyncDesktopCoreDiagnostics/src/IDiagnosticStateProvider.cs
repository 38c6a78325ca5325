/*
 * Contract for components that write a text snapshot of their state; AppStateDiagnosticProvider
 * gives each one its own zip entry.
 */
using System.IO;

namespace Sync.Desktop.Core.Diagnostics
{
	public interface IDiagnosticStateProvider
	{
		void CreateStateReport(TextWriter textWriter);
	}
}
