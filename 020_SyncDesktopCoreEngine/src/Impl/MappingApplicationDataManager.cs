/*
 * Keeps a locked list of mapped folders and, for each one, maintains a hidden application-data
 * folder (named with a dot before the application name) that holds a spool subfolder. On start,
 * every mapping reported by the item manager is prepared. Preparing registers the folder, checks
 * permissions, creates the folders and hands attribute and permission setup to the subclass.
 * Removing unregisters the folder, lets the subclass strip its attributes, then deletes the
 * application-data tree. Path lookups resolve a file path to the application-data folder of the
 * registered mapping that matches it. The list is read and changed only under the lock, while all
 * file system work runs outside it.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sync.Desktop.Core.Engine.Impl
{
    /// <summary>
    /// Subclasses supply the platform-specific attribute and permission handling through the two
    /// abstract hooks.
    /// </summary>
    public abstract class MappingApplicationDataManager : Service, IMappingApplicationDataManager
    {
        protected static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly IItemManager itemManager;
        /// <summary>
        /// Guards only mappingPaths, so callers on different threads see a consistent set of
        /// registered mappings.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Registered mapping roots, in insertion order, with no duplicates; lookups pick the first
        /// match in this order.
        /// </summary>
        private readonly IList<LocalPath> mappingPaths = new List<LocalPath>();

        /// <summary>
        /// File system instance.
        /// </summary>
        private readonly IFileSystem fileSystem;

        protected MappingApplicationDataManager(IItemManager itemManager, IFileSystem fileSystem)
        {
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(fileSystem, "fileSystem");

            this.itemManager = itemManager;
            this.fileSystem = fileSystem;
        }

        /// <summary>
        /// Exposes the injected file system to subclasses for their attribute and permission work.
        /// </summary>
        protected IFileSystem FileSystem { get { return this.fileSystem; } }

        /// <summary>
        /// Prepares the application data folder for mapping.
        /// </summary>
        /// <param name="mappingFolder">The localPath.</param>       
        public void PrepareApplicationDataFolderForMapping(LocalPath mappingFolder)
        {
            // Goes through the virtual hook so a subclass override also runs for mappings prepared
            // at start.
            this.PrepareMappingOnFileSystem(mappingFolder);
        }

        /// <summary>
        /// Removes the application data folder from mapping.
        /// </summary>
        /// <param name="mappingFolder">The localPath.</param>       
        public void RemoveApplicationDataFolderFromMapping(LocalPath mappingFolder)
        {
            lock (this.lockObject)
            {
                // Removing a folder that was never prepared, or removing it twice, throws here
                // before any file system change.
                if (!mappingPaths.Contains(mappingFolder))
                {
                    Logger.Error("Trying to cleanup unexisting mapping {0}", mappingFolder);
                    throw new InvalidOperationException(string.Format("Trying to cleanup unexisting mapping {0}", mappingFolder));
                }

                // The folder is unregistered before cleanup, so path lookups under it fail even
                // while its files are still being deleted.
                mappingPaths.Remove(mappingFolder);
            }

            Logger.Info("Cleaning up mapping folder {0}", mappingFolder);

            // Attributes and permissions set during preparation are cleared before the delete,
            // while the folder tree still exists.
            this.RemoveFolderAttributesAndPermissions(mappingFolder);
            var appDataFolderPath = (string)this.GetApplicationDataFolderPath(mappingFolder);
            this.fileSystem.DeleteFolder(appDataFolderPath, DeleteFolderOption.RecurseSubfoldersSucceedIfNonEmpty);
        }

        public LocalPath FindApplicationDataFolderByPath(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            return GetAppdataPath(localPath);
        }

        /// <summary>
        /// The folder is registered before the permission check, so it stays registered even if
        /// preparation throws.
        /// </summary>
        protected virtual void PrepareMappingOnFileSystem(LocalPath mappingFolder)
        {
            lock (this.lockObject)
            {
                // Preparing the same folder again is allowed and leaves a single entry.
                if (!mappingPaths.Contains(mappingFolder))
                {
                    mappingPaths.Add(mappingFolder);
                }
            }

            Logger.Info("Preparing mapping folder {0}", mappingFolder);

            if (!this.FileSystem.CanCreateSubfoldersAndFilesInFolder((string)mappingFolder))
            {
                throw new InvalidMappingFileSystemPermissionsException(string.Format("Not enough permission to configure folder {0}", mappingFolder), (string)mappingFolder);
            }

            // For a mapping C:\Data this yields C:\Data\. followed by the application name, with
            // the spool folder nested inside it.
            var appDataFolderPath = this.GetApplicationDataFolderPath(mappingFolder);
            var spoolFolderPath = appDataFolderPath.Append(MappingApplicationDataFolders.SpoolFiles);

            try
            {
                // The application-data folder must exist before the subclass applies attributes to
                // it, and the spool folder is created inside it afterwards.
                this.EnsureFolderCreated(appDataFolderPath);
                this.EnsureMappingFolderAttributesAndPermissions(appDataFolderPath);
                this.EnsureFolderCreated(spoolFolderPath);
            }
            catch (UnauthorizedAccessException exception)
            {
                throw new InvalidMappingFileSystemPermissionsException(string.Format("Not enough permission to configure folder {0}", mappingFolder), (string)mappingFolder, exception);
            }
        }

        protected override void DoStart()
        {
            var mappings = this.itemManager.GetMappings().Select(mapping => mapping.LocalPath);
            foreach (var mapping in mappings)
            {
                this.PrepareApplicationDataFolderForMapping(mapping);
            }
        }

        protected LocalPath GetApplicationDataFolderPath(LocalPath mappingFolder)
        {
            return mappingFolder.Append("." + CommonResources.ApplicationName);
        }

        private void EnsureFolderCreated(LocalPath localPath)
        {
            if (!this.fileSystem.FolderExists((string)localPath))
            {
                Logger.Info("Creating folder {0}", localPath);
                this.fileSystem.CreateFolder((string)localPath);
            }
        }

        /// <summary>
        /// Called after the application-data folder has been created, with that folder's path.
        /// </summary>
        protected abstract void EnsureMappingFolderAttributesAndPermissions(LocalPath localPath);

        /// <summary>
        /// Called with the mapping root, not with the application-data folder.
        /// </summary>
        protected abstract void RemoveFolderAttributesAndPermissions(LocalPath mappingFolder);

        private LocalPath GetAppdataPath(LocalPath filePath)
        {
            lock (this.lockObject)
            {
                // A path for which IsDescendant is false against every registered mapping throws
                // instead of returning null.
                if (!this.mappingPaths.Any(filePath.IsDescendant))
                {
                    Logger.Error("Requested app data folder from file from unexisting mapping {0}", filePath);
                    throw new InvalidOperationException(string.Format("Requested app data folder from file from unexisting mapping {0}", filePath));
                }
                Logger.Trace("Requested app data folder for {0}", filePath);
                // Builds the same dotted application-name path as GetApplicationDataFolderPath,
                // applied to the first matching mapping.
                return mappingPaths.First(filePath.IsDescendant).Append(string.Format(".{0}", CommonResources.ApplicationName));
            }
        }
    }
}
