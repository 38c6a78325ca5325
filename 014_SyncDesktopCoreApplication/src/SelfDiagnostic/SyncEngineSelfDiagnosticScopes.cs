using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;

namespace Sync.Desktop.Core.Application.SelfDiagnostic
{
  public static class SyncEngineSelfDiagnosticScopes
  {
    /// <summary>
    /// Applies to application.
    /// </summary>
    public static readonly SelfDiagnosticScope Application = new SelfDiagnosticScope("Application");

    /// <summary>
    /// Applies to current user.
    /// </summary>
    public static readonly SelfDiagnosticScope CurrentUser = new SelfDiagnosticScope("CurrentUser");
  }
}
