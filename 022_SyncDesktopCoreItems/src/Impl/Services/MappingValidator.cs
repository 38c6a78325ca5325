/*
 * Decides whether a local folder can be mapped to a server path, or whether a mapping can be
 * removed. Rule violations come back as a MappingValidationResult holding an exception rather than
 * being thrown. Initialize must be called exactly once with the item manager before any
 * validation; otherwise the validation methods throw InvalidOperationException. Creation checks
 * run in a fixed order: folder filter, supported paths, schedule policy, existing mappings, the
 * local path validator, and finally the item tree. The first failing check decides the reason.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using System;
    using System.Linq;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Entities.Permissions;
    using Sync.Desktop.Core.Application.Entities;
    using Sync.Desktop.Core.Common.MappingsValidation;
    using Sync.Desktop.Core.Configuration;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.UnsupportedNames;

    public class MappingValidator : IMappingValidator
    {
        #region Static Fields

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Fields

        private readonly IFileSystemEntryFilter fileSystemEntryFilter;

        private readonly IMappedFolderPathValidator mappedFolderPathValidator;

        private readonly ISupportedPathsManager supportedPathsManager;

        private readonly ISyncScheduleProvider syncScheduleProvider;

        /// <summary>
        /// Set only by Initialize. It guards itemManager, which is not passed to the constructor
        /// but supplied later.
        /// </summary>
        private bool initialized;

        private IItemManager itemManager;

        #endregion

        #region Constructors and Destructors

        public MappingValidator(
            IMappedFolderPathValidator mappedFolderPathValidator,
            IFileSystemEntryFilter fileSystemEntryFilter,
            ISupportedPathsManager supportedPathsManager,
            ISyncScheduleProvider syncScheduleProvider)
        {
            Guard.NotNull(mappedFolderPathValidator, "mappedFolderPathValidator");
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");
            Guard.NotNull(supportedPathsManager, "supportedPathsManager");
            Guard.NotNull(syncScheduleProvider, "syncScheduleProvider");

            this.mappedFolderPathValidator = mappedFolderPathValidator;
            this.fileSystemEntryFilter = fileSystemEntryFilter;
            this.supportedPathsManager = supportedPathsManager;
            this.syncScheduleProvider = syncScheduleProvider;
        }

        #endregion

        #region Public Methods and Operators

        public MappingValidationResult ValidateMappingCreation(LocalPath localPath, ServerPath effectiveServerPath)
        {
            Guard.NotNull(localPath, "localPath");
            Guard.NotNull(effectiveServerPath, "effectiveServerPath");
            this.EnsureInitialized();

            // The cheap checks that do not need the item manager come first: the filter, supported
            // paths, then schedule policy.
            if (!this.fileSystemEntryFilter.CanMapFolder(localPath))
            {
                return new MappingValidationResult(new CouldNotCreateMappingException(CouldNotCreateMappingReason.CouldNotMapIgnoredFolder, localPath, effectiveServerPath.ToString()));
            }

            if (!this.supportedPathsManager.IsPathSupported(effectiveServerPath))
            {
                return new MappingValidationResult(new CouldNotCreateMappingException(CouldNotCreateMappingReason.CouldNotMapUnsupportedFolder, localPath, effectiveServerPath.ToString()));
            }

            if (!this.syncScheduleProvider.DoesFolderServerPathMatchPolicy(effectiveServerPath))
            {
                return new MappingValidationResult(new CouldNotCreateMappingException(CouldNotCreateMappingReason.CouldNotCreateMappingDueToScheduleBlocking, localPath, effectiveServerPath.ToString()));
            }

            // The mappings are fetched once and used both for the duplicate check and for the
            // local path validator.
            MappingDto[] mappings = this.itemManager.GetMappings();

            // SingleOrDefault throws if two mappings share this effective server path; with none
            // it yields null and the duplicate check is skipped.
            var existingMapping = mappings.SingleOrDefault(m => m.EffectiveServerPath == effectiveServerPath);
            if (existingMapping != null)
            {
                // An existing mapping for the same server path is rejected when it points at a
                // different local folder or is about to be removed. Re-mapping the same local
                // folder to a mapping that stays passes on to the later checks.
                if (existingMapping.LocalPath != localPath || existingMapping.MappingState == Entities.MappingState.ToBeRemoved)
                {
                    Logger.Debug("Mapping to folder '{0}' already exists.", localPath);
                    return new MappingValidationResult(new CouldNotCreateMappingException(CouldNotCreateMappingReason.MappingAlreadyExists, localPath, existingMapping.ServerPath.ToString()));
                }
            }

            // The candidate path is checked against every existing mapping's local path, including
            // one just allowed through above.
            MappedFolderLocalValidationResult folderLocalValidationBaseResult = this.mappedFolderPathValidator.ValidateMappingPath(localPath, mappings.Select(m => m.LocalPath));
            if (folderLocalValidationBaseResult != MappedFolderLocalValidationResult.ValidationSucceeded)
            {
                return new MappingValidationResult(GetLocalPathValidationError(localPath, folderLocalValidationBaseResult));
            }

            // SingleOrDefault throws if more than one item has this effective path.
            ItemDto existingItem = this.itemManager.GetItemsByEffectivePath(effectiveServerPath).SingleOrDefault();
            if (existingItem is FileDto)
            {
                return new MappingValidationResult(new CouldNotCreateMappingException(CouldNotCreateMappingReason.CouldNotMapFile, localPath, effectiveServerPath.ToString()));
            }

            // Casting null yields null, so this line runs before the null check without error.
            var existingFolder = (FolderDto)existingItem;
            // A server path with no item yet can be mapped only if its parent item exists and the
            // parent's server path is not ignored by the filter.
            if (existingItem == null)
            {
                ItemDto parentItem = this.itemManager.GetItemsByEffectivePath(effectiveServerPath.Parent).SingleOrDefault();
                if (parentItem == null)
                {
                    return new MappingValidationResult(new CouldNotCreateMappingException(CouldNotCreateMappingReason.CouldNotMapNonExistingFolder, localPath, effectiveServerPath.ToString()));
                }

                if (this.fileSystemEntryFilter.ShouldIgnoreFolder(parentItem.PathMapping.ServerPath))
                {
                    return new MappingValidationResult(new CouldNotCreateMappingException(CouldNotCreateMappingReason.CouldNotMapInsideBlacklistedFolder, localPath, effectiveServerPath.ToString()));
                }
            }
            else if (existingFolder.LinkPath != null && existingFolder.PermissionLevel == PermissionLevel.None)
            {
                // An existing linked folder with PermissionLevel.None cannot be mapped.
                return new MappingValidationResult(new CouldNotCreateMappingException(CouldNotCreateMappingReason.CouldNotMapLinkedFolderWithoutPermissions, localPath, effectiveServerPath.ToString()));
            }

            return MappingValidationResult.Successful;
        }

        /// <summary>
        /// Uses the first mapping whose local path matches, then hands off to the shared check
        /// below.
        /// </summary>
        public MappingValidationResult ValidateMappingRemoval(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");
            this.EnsureInitialized();

            MappingDto mappingToUpdate = this.itemManager.GetMappings().FirstOrDefault(m => m.LocalPath == localPath);
            return this.ValidateMappingRemoval(mappingToUpdate, localPath);
        }

        /// <summary>
        /// Uses the first mapping whose ServerPath matches; the effective server path is not
        /// considered here.
        /// </summary>
        public MappingValidationResult ValidateMappingRemoval(ServerPath serverPath)
        {
            Guard.NotNull(serverPath, "serverPath");
            this.EnsureInitialized();

            MappingDto mappingToUpdate = this.itemManager.GetMappings().FirstOrDefault(m => m.ServerPath == serverPath);
            return this.ValidateMappingRemoval(mappingToUpdate, serverPath);
        }

        /// <summary>Allows the validator to get dependencies</summary>
        public void Initialize(IItemManager itemManager)
        {
            // This is a one-time call: a second call throws even if it passes the same item
            // manager.
            Guard.NotNull(itemManager, "itemManager");
            if (this.initialized)
            {
                throw new InvalidOperationException("Already initialized");
            }

            this.itemManager = itemManager;

            this.initialized = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Turns local path validator outcomes into mapping error reasons, and several outcomes
        /// share one reason. For example, AlreadyMapped, IsInsideAnAlreadyMappedFolder and
        /// MappedFolderIsAlreadyBeingSynchronized all give PathAlreadyMapped. OtherIssue gives
        /// CouldNotMapIgnoredFolder, the same reason as a filter rejection. Any value not listed
        /// gives InvalidLocalPath.
        /// </summary>
        private static Exception GetLocalPathValidationError(LocalPath localPath, MappedFolderLocalValidationResult folderLocalValidationBaseResult)
        {
            switch (folderLocalValidationBaseResult)
            {
                case MappedFolderLocalValidationResult.AlreadyMapped:
                    return new CouldNotCreateMappingException(CouldNotCreateMappingReason.PathAlreadyMapped, localPath);
                case MappedFolderLocalValidationResult.IsInsideAnAlreadyMappedFolder:
                case MappedFolderLocalValidationResult.MappedFolderIsAlreadyBeingSynchronized:
                    return new CouldNotCreateMappingException(CouldNotCreateMappingReason.PathAlreadyMapped, localPath);
                case MappedFolderLocalValidationResult.LocalFolderIsAlreadyBeingSynchronized:
                    return new CouldNotCreateMappingException(CouldNotCreateMappingReason.ParentIsLinked, localPath);
                case MappedFolderLocalValidationResult.ContainsAnAlreadyMappedFolder:
                    return new CouldNotCreateMappingException(CouldNotCreateMappingReason.PathContainsAEMappedFolder, localPath);
                case MappedFolderLocalValidationResult.HasListPermissionProblem:
                case MappedFolderLocalValidationResult.AccessDenied:
                    return new CouldNotCreateMappingException(CouldNotCreateMappingReason.PathHasReadWritePermissionProblems, localPath);
                case MappedFolderLocalValidationResult.HasReadPermissionProblem:
                    return new CouldNotCreateMappingException(CouldNotCreateMappingReason.CouldNotCreateMappingDueToLocalReadGeneralIssue, localPath);
                case MappedFolderLocalValidationResult.NetworkDriveIsNotSupported:
                    return new CouldNotCreateMappingException(CouldNotCreateMappingReason.NetworkMappingLocalPath, localPath);
                case MappedFolderLocalValidationResult.MaximumFilePathLimitWouldBeExceeded:
                    return new CouldNotCreateMappingException(CouldNotCreateMappingReason.MappingExceedsMaxPathLength, localPath);
                case MappedFolderLocalValidationResult.OtherIssue:
                    return new CouldNotCreateMappingException(CouldNotCreateMappingReason.CouldNotMapIgnoredFolder, localPath);
                default:
                    return new CouldNotCreateMappingException(CouldNotCreateMappingReason.InvalidLocalPath, localPath);
            }
        }

        private void EnsureInitialized()
        {
            if (!this.initialized)
            {
                throw new InvalidOperationException("Validator is not initialized");
            }
        }

        /// <summary>
        /// Shared by both removal overloads; the path is used only in the error messages.
        /// </summary>
        private MappingValidationResult ValidateMappingRemoval(MappingDto mappingToUpdate, Path path)
        {
            if (mappingToUpdate == null)
            {
                return new MappingValidationResult(new CouldNotRemoveMappingException(string.Format("No mapping found for path '{0}'", path)));
            }

            // Treats the item manager as an IItemProvider; this cast throws InvalidCastException
            // if the manager does not implement that interface. The lookup key is the mapping's
            // ServerPath, its FileSpacePath and the Folder entry type.
            var mappedFolderItem = ((IItemProvider)this.itemManager).FindMappedItem(new ServerItemKey(mappingToUpdate.ServerPath, mappingToUpdate.FileSpacePath, FileSystemEntryType.Folder));
            if (mappedFolderItem == null)
            {
                return new MappingValidationResult(new CouldNotRemoveMappingException(string.Format("No mapped folder found for path '{0}'", path)));
            }

            return MappingValidationResult.Successful;
        }

        #endregion
    }
}
