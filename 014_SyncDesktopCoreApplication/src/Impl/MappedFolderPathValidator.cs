/*
 * Validates a local folder chosen for a new mapping against four base rules. When other mappings
 * exist, it adds rules that reject a folder that is already mapped or that lies inside or above a
 * mapped folder. ValidateMappingPath stores the given mappings in a field before calling the base
 * ValidatePath, and GetValidationRules reads that field, so the list passes between the two calls
 * through instance state.
 */
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.MappingsValidation;
using Sync.Desktop.Core.Items.UnsupportedNames;

namespace Sync.Desktop.Core.Application.Impl
{
    public class MappedFolderPathValidator : FolderPathBaseValidator, IMappedFolderPathValidator
    {
        private readonly IFileSystem fileSystem;
        private readonly ISupportedPathsManager supportedPathsManager;
        /// <summary>
        /// Holds the last list passed to ValidateMappingPath, and it stays set after that call
        /// returns.
        /// </summary>
        private IEnumerable<LocalPath> localMappings;

        public MappedFolderPathValidator(IFileSystem fileSystem, ISupportedPathsManager supportedPathsManager) : base(fileSystem)
        {
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(supportedPathsManager, "supportedPathsManager");
            this.fileSystem = fileSystem;
            this.supportedPathsManager = supportedPathsManager;
        }

        public MappedFolderLocalValidationResult ValidateMappingPath(LocalPath mappingLocalPath, IEnumerable<LocalPath> mappingsLocalPaths)
        {
            this.localMappings = mappingsLocalPaths;
            return this.ValidatePath(mappingLocalPath);
        }

        protected override IList<ILocalPathValidationRule> GetValidationRules()
        {
            List<ILocalPathValidationRule> rules = new List<ILocalPathValidationRule>
            {
                new LocalPathIsSupportedValidationRule(this.supportedPathsManager),
                new TargetDriveIsNotFixedValidationRule(this.fileSystem),
                new TargetFolderAvailableValidationRule(this.fileSystem),
                new MaximumFilePathValidationRule(this.fileSystem)
            };

            // A null or empty list skips both overlap rules, so with no existing mappings only the
            // four base rules apply.
            if (localMappings != null && localMappings.Any())
            {
                rules.Add(new LocalFolderNotMappedValidationRule(this.localMappings));
                rules.Add(new LocalFolderIsNotAncestorOrDescendantOfMappedFolderValidationRule(this.localMappings));
            }

            return rules;
        }
    }
}
