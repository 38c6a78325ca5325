/*
 * Base for sync engine issues that adapts the general handler factory method to the sync engine
 * context. The public CreateDiagnosticHandler casts the context with as and throws
 * InvalidOperationException when it is not a SyncEngineSelfDiagnosticContext, including when it is
 * null. Subclasses therefore only ever receive that concrete type.
 */
using System;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;

namespace Sync.Desktop.Core.Application.SelfDiagnostic
{
  public abstract class SyncEngineSelfDiagnosticIssue : ISelfDiagnosticKnownIssue
  {
    public abstract SelfDiagnosticKnownIssueId Id { get; }

    public abstract SelfDiagnosticScope Scope { get; }

    public ISelfDiagnosticHandler CreateDiagnosticHandler(ISelfDiagnosticContext selfDiagnosticContext)
    {
      var syncEngineSelfDiagnosticContext = selfDiagnosticContext as SyncEngineSelfDiagnosticContext;
      if (syncEngineSelfDiagnosticContext == null)
      {
        throw new InvalidOperationException("Sync engine self diagnostic context has been expected");
      }

      return CreateDiagnosticHandler(syncEngineSelfDiagnosticContext);
    }

    protected abstract ISelfDiagnosticHandler CreateDiagnosticHandler(SyncEngineSelfDiagnosticContext selfDiagnosticContext);
  }
}
