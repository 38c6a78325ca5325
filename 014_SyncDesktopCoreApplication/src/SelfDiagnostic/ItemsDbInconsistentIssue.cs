using Sync.Common.Contracts;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;

namespace Sync.Desktop.Core.Application.SelfDiagnostic
{
  /// <summary>
  /// Inconsistent data in Items database: more than 1 sync folder is defined,
  /// or sync folder path is inconsistent with sync folder path defined in configuration manager.
  /// </summary>
  public sealed class ItemsDbInconsistentIssue : SyncEngineSelfDiagnosticIssue
  {
    public override SelfDiagnosticKnownIssueId Id { get { return SyncEngineKnownIssueIds.ItemsDbInconsistent; } }

    public override SelfDiagnosticScope Scope { get { return SyncEngineSelfDiagnosticScopes.CurrentUser; } }

    protected override ISelfDiagnosticHandler CreateDiagnosticHandler(SyncEngineSelfDiagnosticContext selfDiagnosticContext)
    {
      Guard.NotNull(selfDiagnosticContext, "selfDiagnosticContext");

      return new ItemsDbInconsistentIssueHandler(selfDiagnosticContext.ConfigurationManager);
    }
  }
}
