/*
 * Contract for one source of diagnostic data, which writes its files into the report folder it is
 * given.
 */
namespace Sync.Desktop.Core.Diagnostics
{
	public interface IDiagnosticProvider
	{
		void CreateDiagnosticFiles(string reportFolder);
	}
}
