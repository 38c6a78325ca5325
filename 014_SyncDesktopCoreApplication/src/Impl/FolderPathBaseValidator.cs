/*
 * Checks a candidate sync-location path against a list of rules supplied by a subclass and reports
 * the first problem found as a MappedFolderLocalValidationResult. Network paths are rejected
 * before any rule runs. Otherwise the path becomes a LocalPath and the rules are tried in order
 * until one fails, and that rule's runtime type selects the result from a fixed table. Any
 * exception during validation is logged and reported as AccessDenied.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.MappingsValidation;
using NLog;

namespace Sync.Desktop.Core.Application.Impl
{
    /// <summary>
    /// Base implementation of validator to validate sync location folders.
    /// </summary>
    public abstract class FolderPathBaseValidator
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keyed by exact rule type, so a subclass of a listed rule does not match. Two rules share
        /// AccessDenied, so that result alone does not say which check failed.
        /// </summary>
        private readonly Dictionary<Type, MappedFolderLocalValidationResult> rulesToResultMapping = new Dictionary<Type, MappedFolderLocalValidationResult>
            {
                { typeof(FreeSpaceAmountValidationRule), MappedFolderLocalValidationResult.NotEnoughSpaceOnTargetDrive },
                { typeof(LocalPathIsSupportedValidationRule), MappedFolderLocalValidationResult.LocalPathIsNotSupported },
                { typeof(MaximumFilePathValidationRule), MappedFolderLocalValidationResult.MaximumFilePathLimitWouldBeExceeded },
                { typeof(ProhibitedDesktopFoldersValidationRule), MappedFolderLocalValidationResult.MappedFolderIsProhibited },
                { typeof(LocalFolderNotMappedValidationRule), MappedFolderLocalValidationResult.MappedFolderIsAlreadyBeingSynchronized },
                { typeof(LocalFolderIsNotAncestorOrDescendantOfMappedFolderValidationRule), MappedFolderLocalValidationResult.LocalFolderIsAlreadyBeingSynchronized },
                { typeof(SyncFolderPathAvailableValidationRule), MappedFolderLocalValidationResult.AccessDenied },
                { typeof(TargetDriveIsNotFixedValidationRule), MappedFolderLocalValidationResult.NetworkDriveIsNotSupported },
                { typeof(TargetFolderAvailableValidationRule), MappedFolderLocalValidationResult.AccessDenied },
                { typeof(TargetFolderEmptyValidationRule), MappedFolderLocalValidationResult.TargetFolderIsNotEmpty },
                { typeof(SyncFolderIsNotReparsePointValidationRule), MappedFolderLocalValidationResult.ReparsePointIsNotSupported }
            };

        private readonly IFileSystem fileSystem;

        protected FolderPathBaseValidator(IFileSystem fileSystem)
        {
            Guard.NotNull(fileSystem, "fileSystem");
            this.fileSystem = fileSystem;
        }

        protected MappedFolderLocalValidationResult ValidatePath(string syncLocationPath)
        {
            try
            {
                // Checked before LocalPath.Create, so network paths get this result without being
                // parsed or run through any rule.
                if (this.fileSystem.IsNetworkPath(syncLocationPath))
                {
                    return MappedFolderLocalValidationResult.NetworkDriveIsNotSupported;
                }

                var localPath = LocalPath.Create(syncLocationPath);

                foreach (var rule in GetValidationRules())
                {
                    if (!rule.IsValid(localPath))
                    {
                        // The first failure wins and later rules are not evaluated. A rule whose
                        // type is missing from the table throws KeyNotFoundException here, which
                        // the catch below turns into AccessDenied.
                        return this.rulesToResultMapping[rule.GetType()];
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Failed to validate local path.");
                return MappedFolderLocalValidationResult.AccessDenied;
            }

            return MappedFolderLocalValidationResult.ValidationSucceeded;
        }

        /// <summary>
        /// The order of the returned list matters, because the earliest failing rule decides the
        /// result.
        /// </summary>
        protected abstract IList<ILocalPathValidationRule> GetValidationRules();
    }
}
