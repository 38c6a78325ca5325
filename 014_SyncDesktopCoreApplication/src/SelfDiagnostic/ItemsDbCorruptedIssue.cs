/*
 * Declares the per-user check for a corrupted items database, reusing DbCorruptedDiagnosticHandler
 * with the database name "Items".
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;

namespace Sync.Desktop.Core.Application.SelfDiagnostic
{
    public sealed class ItemsDbCorruptedIssue : SyncEngineSelfDiagnosticIssue
    {
        public override SelfDiagnosticKnownIssueId Id
        {
            get { return SyncEngineKnownIssueIds.ItemsDbCorrupted; }
        }

        public override SelfDiagnosticScope Scope
        {
            get { return SyncEngineSelfDiagnosticScopes.CurrentUser; }
        }

        protected override ISelfDiagnosticHandler CreateDiagnosticHandler(SyncEngineSelfDiagnosticContext selfDiagnosticContext)
        {
            Guard.NotNull(selfDiagnosticContext, "selfDiagnosticContext");

            // Unlike the configuration checks, this one uses AppDataUserDataFolderPath, which fits
            // its CurrentUser scope.
            return new DbCorruptedDiagnosticHandler(selfDiagnosticContext.ConfigurationManager.AppDataUserDataFolderPath, "Items");
        }
    }
}
