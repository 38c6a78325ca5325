/*
 * Validates a folder chosen as the initial sync folder by supplying a fixed set of six rules to
 * the shared ValidatePath logic of FolderPathBaseValidator. Compared with the mapped folder
 * validator, this set also checks that the folder is not a reparse point and is not a prohibited
 * desktop folder. It checks availability with the sync folder rule rather than the target folder
 * rule.
 */
using System.Collections.Generic;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.MappingsValidation;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.UnsupportedNames;

namespace Sync.Desktop.Core.Application.Impl
{
    public class InitialSyncFolderPathValidator : FolderPathBaseValidator, IInitialSyncFolderPathValidator
    {
        private readonly IFileSystem fileSystem;
        private readonly ITopLevelFolderResolver topLevelFolderResolver;
        private readonly ISupportedPathsManager supportedPathsManager;

        public InitialSyncFolderPathValidator(
            IFileSystem fileSystem,
            ITopLevelFolderResolver topLevelFolderResolver,
            ISupportedPathsManager supportedPathsManager)
                : base(fileSystem)
        {
            Guard.NotNull(topLevelFolderResolver, "topLevelFolderResolver");
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(supportedPathsManager, "supportedPathsManager");
            this.fileSystem = fileSystem;
            this.supportedPathsManager = supportedPathsManager;
            this.topLevelFolderResolver = topLevelFolderResolver;
        }

        /// <summary>
        /// The path string is handed straight to the base ValidatePath, which applies the rules
        /// listed below.
        /// </summary>
        public MappedFolderLocalValidationResult ValidateInitialSyncFolderPath(string mappingLocalPath)
        {
            return this.ValidatePath(mappingLocalPath);
        }

        /// <summary>
        /// A new list is built on each call from the injected services, in the order shown. Unlike
        /// the mapped folder validator, this set does not depend on any per-call state.
        /// </summary>
        protected override IList<ILocalPathValidationRule> GetValidationRules()
        {
            List<ILocalPathValidationRule> rules = new List<ILocalPathValidationRule>
            {
                new LocalPathIsSupportedValidationRule(this.supportedPathsManager),
                new SyncFolderIsNotReparsePointValidationRule(this.fileSystem),
                new TargetDriveIsNotFixedValidationRule(this.fileSystem),
                new SyncFolderPathAvailableValidationRule(this.fileSystem),
                new MaximumFilePathValidationRule(this.fileSystem),
                new ProhibitedDesktopFoldersValidationRule(this.topLevelFolderResolver)
            };

            return rules;
        }
    }
}
