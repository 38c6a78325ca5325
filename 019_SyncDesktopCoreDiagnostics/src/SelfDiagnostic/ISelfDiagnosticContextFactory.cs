/*
 * Creates the context that one scan's handlers share.
 */
namespace Sync.Desktop.Core.Diagnostics.SelfDiagnostic
{
	public interface ISelfDiagnosticContextFactory
	{
		ISelfDiagnosticContext CreateContext();
	}
}
