/*
 * Concrete scan context that holds no state of its own.
 */
namespace Sync.Desktop.Core.Diagnostics.SelfDiagnostic
{
	public class SelfDiagnosticContext : ISelfDiagnosticContext
	{
	}
}
