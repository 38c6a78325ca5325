/*
 * Checks at startup that a configured sync folder path is still usable. IsValid checks the string
 * with Guard.NotNullOrEmpty, returns false if it is not a valid LocalPath, and otherwise runs each
 * rule in turn, stopping at the first one that fails.
 */
using System.Collections.Generic;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.MappingsValidation;

namespace Sync.Desktop.Core.Application.Impl
{
    public sealed class SyncFolderPathStartupValidator : ISyncFolderPathStartupValidator
    {
        private readonly IFileSystem fileSystem;

        public SyncFolderPathStartupValidator(IFileSystem fileSystem)
        {
            Guard.NotNull(fileSystem, "fileSystem");
            this.fileSystem = fileSystem;
        }

        public bool IsValid(string localPath)
        {
            Guard.NotNullOrEmpty(localPath, "localPath");

            LocalPath path;
            if (LocalPath.TryCreate(localPath, out path))
            {
                foreach (ILocalPathValidationRule rule in this.GetValidationRules())
                {
                    // Stops at the first failing rule; with the single rule below, this means the
                    // folder must not be a reparse point.
                    if (!rule.IsValid(path))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        private IList<ILocalPathValidationRule> GetValidationRules()
        {
            // Only the reparse point rule is checked here, a smaller set than the six rules used
            // when a sync folder is first chosen.
            List<ILocalPathValidationRule> rules = new List<ILocalPathValidationRule>
            {
                new SyncFolderIsNotReparsePointValidationRule(this.fileSystem)
            };

            return rules;
        }
    }
}
