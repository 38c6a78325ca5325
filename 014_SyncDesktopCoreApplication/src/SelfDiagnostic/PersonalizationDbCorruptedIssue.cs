/*
 * Registers the Personalization database corruption check under the current user scope. Its
 * handler is the shared DbCorruptedDiagnosticHandler, pointed at the per-user data folder and the
 * database name Personalization. Detection and dropping therefore follow that handler's integrity
 * check.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;

namespace Sync.Desktop.Core.Application.SelfDiagnostic
{
  /// <summary>
  /// Corrupted Personalization database.
  /// </summary>
  public sealed class PersonalizationDbCorruptedIssue : SyncEngineSelfDiagnosticIssue
  {
    public override SelfDiagnosticKnownIssueId Id { get { return SyncEngineKnownIssueIds.PersonalizationDbCorrupted; } }

    public override SelfDiagnosticScope Scope { get { return SyncEngineSelfDiagnosticScopes.CurrentUser; } }

    protected override ISelfDiagnosticHandler CreateDiagnosticHandler(SyncEngineSelfDiagnosticContext selfDiagnosticContext)
    {
      Guard.NotNull(selfDiagnosticContext, "selfDiagnosticContext");

      return new DbCorruptedDiagnosticHandler(selfDiagnosticContext.ConfigurationManager.AppDataUserDataFolderPath, "Personalization");
    }
  }
}
