/*
 * Declares the application-wide check for a corrupted configuration database; each run gets a
 * DbCorruptedDiagnosticHandler bound to the application data folder and the database name
 * "Configuration".
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;

namespace Sync.Desktop.Core.Application.SelfDiagnostic
{
    public sealed class ConfigurationDbCorruptedIssue : SyncEngineSelfDiagnosticIssue
    {
        public override SelfDiagnosticKnownIssueId Id
        {
            get { return SyncEngineKnownIssueIds.ConfigurationDbCorrupted; }
        }

        public override SelfDiagnosticScope Scope
        {
            get { return SyncEngineSelfDiagnosticScopes.Application; }
        }

        protected override ISelfDiagnosticHandler CreateDiagnosticHandler(SyncEngineSelfDiagnosticContext selfDiagnosticContext)
        {
            Guard.NotNull(selfDiagnosticContext, "selfDiagnosticContext");

            // This check uses the application-wide data folder, not the per-user folder that the
            // items check passes.
            return new DbCorruptedDiagnosticHandler(selfDiagnosticContext.ConfigurationManager.ApplicationDataFolderPath, "Configuration");
        }
    }
}
