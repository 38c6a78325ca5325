/*
 * Declares the application-wide check for a configuration database whose stored sync folder no
 * longer validates. Its handler is built from three inputs taken from the context: the encryptor
 * used to read configuration rows, the sync-folder startup validator and the application data
 * folder path.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;

namespace Sync.Desktop.Core.Application.SelfDiagnostic
{
    public sealed class ConfigurationDbInconsistentIssue : SyncEngineSelfDiagnosticIssue
    {
        public override SelfDiagnosticKnownIssueId Id
        {
            get { return SyncEngineKnownIssueIds.ConfigurationDbInconsistent; }
        }

        public override SelfDiagnosticScope Scope
        {
            get { return SyncEngineSelfDiagnosticScopes.Application; }
        }

        protected override ISelfDiagnosticHandler CreateDiagnosticHandler(SyncEngineSelfDiagnosticContext selfDiagnosticContext)
        {
            Guard.NotNull(selfDiagnosticContext, "selfDiagnosticContext");

            // A new handler is built on every call, so no scan state carries over from one run to
            // the next.
            return new ConfigurationDbInconsistentIssueHandler(
                selfDiagnosticContext.SymmetricEncryptor,
                selfDiagnosticContext.SyncFolderPathStartupValidator,
                selfDiagnosticContext.ConfigurationManager.ApplicationDataFolderPath);
        }
    }
}
