/*
 * Adapts the supported-paths manager to the local path validation rule interface.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.UnsupportedNames;

namespace Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules
{
    public class LocalPathIsSupportedValidationRule : ILocalPathValidationRule
    {
        private readonly ISupportedPathsManager supportedPathsManager;

        public LocalPathIsSupportedValidationRule(ISupportedPathsManager supportedPathsManager)
        {
            Guard.NotNull(supportedPathsManager, "supportedPathsManager");

            this.supportedPathsManager = supportedPathsManager;
        }

        public bool IsValid(LocalPath localPath)
        {
            // The verdict comes entirely from the supported-paths manager. This rule adds no
            // checks of its own, not even the null guard the other rules use.
            return supportedPathsManager.IsPathSupported(localPath);
        }
    }
}
