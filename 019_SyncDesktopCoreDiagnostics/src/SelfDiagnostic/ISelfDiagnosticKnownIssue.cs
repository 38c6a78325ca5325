/*
 * A known issue, identified by id and scope, that builds its handler per scan context.
 */
namespace Sync.Desktop.Core.Diagnostics.SelfDiagnostic
{
	public interface ISelfDiagnosticKnownIssue
	{
		SelfDiagnosticKnownIssueId Id { get; }

		SelfDiagnosticScope Scope { get; }

		ISelfDiagnosticHandler CreateDiagnosticHandler(ISelfDiagnosticContext selfDiagnosticContext);
	}
}
