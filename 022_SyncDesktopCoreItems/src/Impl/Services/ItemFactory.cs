/*
 * Creates the item objects of one ItemMap and registers them in it. Each public Create method
 * builds the object through a matching Internal method and then hands it to AfterItemCreated.
 * AfterItemCreated records special folders in the map, attaches the item to its parent, adds it to
 * the map, binds Folder instances to a mapping found by local path, resets the state, and
 * refreshes name conflicts, the ignore flag and the policy flag. CreateItemFromDto chooses the
 * kind of item from the DTO's server path and link path. For ordinary items it looks up the parent
 * among the map's folders, so a parent has to be registered before its children.
 */
using System;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Desktop.Core.Items.UnsupportedNames;

namespace Sync.Desktop.Core.Items.Impl.Services
{
    /// <summary>
    /// Factory responsible for creating all items of a particular item map instance.
    /// </summary>
    internal sealed class ItemFactory
    {
        /// <summary>
        /// Used only to log items skipped by the policy refresh because they are ignored.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ItemStateProvider itemStateProvider;
        private readonly IUserIdentityProvider userIdentityProvider;
        private readonly IFileSystemEntryFilter fileSystemEntryFilter;
        private readonly ISyncScheduleProvider syncScheduleProvider;
        private readonly ISupportedPathsManager supportedPathsManager;
        private readonly NameConflictManager nameConflictManager;
        private readonly ItemMap map;

        internal ItemFactory(
            ItemMap map,
            NameConflictManager nameConflictManager,
            ItemStateProvider itemStateProvider,
            IUserIdentityProvider userIdentityProvider,
            ISupportedPathsManager supportedPathsManager,
            IFileSystemEntryFilter fileSystemEntryFilter,
            ISyncScheduleProvider syncScheduleProvider)
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(nameConflictManager, "nameConflictManager");
            Guard.NotNull(itemStateProvider, "itemStateProvider");
            Guard.NotNull(supportedPathsManager, "supportedPathsManager");
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");
            Guard.NotNull(syncScheduleProvider, "syncScheduleProvider");

            this.map = map;
            this.nameConflictManager = nameConflictManager;
            this.itemStateProvider = itemStateProvider;
            this.userIdentityProvider = userIdentityProvider;
            this.fileSystemEntryFilter = fileSystemEntryFilter;
            this.syncScheduleProvider = syncScheduleProvider;
            this.supportedPathsManager = supportedPathsManager;
        }

        /// <summary>
        /// Read from the provider on every access. Every created item gets this value in its
        /// constructor, and it also builds the file space and top-level server paths.
        /// </summary>
        private GuidIdentity CurrentUserID
        {
            get { return this.userIdentityProvider.UserID; }
        }

        public CurrentUserFileSpaceFolder CreateCurrentUserFileSpaceFolder(Guid id)
        {
            // Building the object and registering it are separate steps. This lets
            // CreateItemFromDto load DTO data between them, while these public methods register
            // right away.
            var folder = this.CreateCurrentUserFileSpaceFolderInternal(id);
            this.AfterItemCreated(folder);
            return folder;
        }

        public TopLevelFolder CreateTopLevelFolder(
            Guid id, TopLevelFoldersName folderName)
        {
            var folder = this.CreateTopLevelFolderInternal(id, folderName);
            this.AfterItemCreated(folder);
            return folder;
        }

        public LinkedFolder CreateLinkedFolder(
            Guid id, PathMapping pathMapping, ServerPath linkPath)
        {
            var linkedFolder = this.CreateLinkedFolderInternal(id, pathMapping, linkPath);
            this.AfterItemCreated(linkedFolder);
            return linkedFolder;
        }

        /// <summary>
        /// Factory method for creating non-persisted items (marked as mapped by default).
        /// </summary>
        public IInternalItem CreateItem(
            Guid id, PathMapping pathMapping, FileSystemEntryType type,
            IInternalFolder parentFolder)
        {
            // The parent is passed in directly here, so no lookup by server path is done, and the
            // parent gets this item as a child in AfterItemCreated.
            IInternalItem item = this.CreateItemInternal(id, pathMapping, type, parentFolder);
            this.AfterItemCreated(item);
            return item;
        }

        /// <summary>
        /// Factory method for creating non-persisted items from the specified <code>ItemDto</code> object.
        /// </summary>
        public IInternalItem CreateItemFromDto(ItemDto itemDto)
        {
            IInternalItem item = null;

            // The checks run in a fixed order: the file space path first, then a top-level folder
            // name, then a link path. Only a folder matching none of them becomes an ordinary
            // folder that needs a parent lookup.
            if (itemDto is FolderDto folderDto)
            {
                if (folderDto.PathMapping.ServerPath.IsFileSpaceFolder)
                {
                    item = this.CreateCurrentUserFileSpaceFolderInternal(folderDto.ID);
                }
                else if (folderDto.PathMapping.ServerPath.TopLevelFolderName.HasValue)
                {
                    item = this.CreateTopLevelFolderInternal(folderDto.ID, folderDto.PathMapping.ServerPath.TopLevelFolderName.Value);
                }
                else if (folderDto.LinkPath != (ServerPath) null)
                {
                    item = this.CreateLinkedFolderInternal(folderDto.ID, folderDto.PathMapping, folderDto.LinkPath);
                }
                else
                {
                    item = this.CreateItemInternal(
                        folderDto.ID,
                        folderDto.PathMapping,
                        folderDto.FileSpaceID,
                        FileSystemEntryType.Folder,
                        folderDto.LocalVersion.State,
                        folderDto.ServerVersion.State);
                }
            }

            // A DTO that is neither a FolderDto nor a FileDto leaves item null. The method then
            // returns null without loading or registering anything.
            if (itemDto is FileDto fileDto)
            {
                item = this.CreateItemInternal(
                    fileDto.ID,
                    fileDto.PathMapping,
                    fileDto.FileSpaceID,
                    FileSystemEntryType.File,
                    fileDto.LocalVersion.State,
                    fileDto.ServerVersion.State);
            }

            if (item != null)
            {
                // Data is loaded before registration, so AfterItemCreated works on the restored
                // paths. AfterItemCreated still sets State to Initial afterwards.
                item.LoadFromDto(itemDto);

                this.AfterItemCreated(item);
            }

            return item;
        }

        /// <summary>
        /// Checks if mapped parent is valid for a child to be mapped as well
        /// </summary>
        private static bool CanParentHaveThatState(ItemVersionState itemState, ItemVersionState parentState)
        {
            // Checks one side, local or server, at a time. For example, a child that Exists under
            // a parent that DoesNotExist is rejected. A DoesNotExist child accepts an Exists or
            // DoesNotExist parent, and an Unknown child accepts any parent. Any other child state
            // throws.
            switch (itemState)
            {
                /*
                    Mapped parent can have only state 'exists'.
                */
                case ItemVersionState.Exists:
                    return parentState == ItemVersionState.Exists;

                /*
                    Parent can have any state, either 'exists' or 'does not exist'.
                */
                case ItemVersionState.DoesNotExist:
                    return parentState == ItemVersionState.Exists || parentState == ItemVersionState.DoesNotExist;

                /*
                    Item's state is unknown - anything is acceptable.
                 */
                case ItemVersionState.Unknown:
                    return true;

                default:
                    throw new NotSupportedException(string.Format("Item state {0} is not supported.", itemState));
            }
        }

        private CurrentUserFileSpaceFolder CreateCurrentUserFileSpaceFolderInternal(Guid id)
        {
            // The file space folder is created without a local path. AfterItemCreated therefore
            // skips the ignore and policy refresh for it.
            var pathMapping = new PathMapping(ServerPath.CreateFileSpacePath(CurrentUserID), null);
            // The third argument is an "unsupported" flag, so it is the negation of
            // IsPathSupported for the whole server path.
            return new CurrentUserFileSpaceFolder(
                id,
                pathMapping,
                !this.supportedPathsManager.IsPathSupported(pathMapping.ServerPath),
                CurrentUserID,
                this.itemStateProvider);
        }

        private TopLevelFolder CreateTopLevelFolderInternal(Guid id, TopLevelFoldersName folderName)
        {
            ServerPath serverPath = ServerPath.CreateTopLevelFolderPath(CurrentUserID, folderName);
            // When no mapping exists for this server path, the local path stays null and the
            // top-level folder is unmapped on disk.
            Mapping mapping = this.map.FindMappingByServerPath(serverPath);

            var pathMapping = new PathMapping(serverPath, mapping?.LocalPath);

            // The parent is whatever file space folder the map holds at this moment.
            // AfterItemCreated stores it through SetCurrentUserFileSpace, so that folder should be
            // created first.
            return new TopLevelFolder(
              id,
              pathMapping,
              !this.supportedPathsManager.IsPathSupported(pathMapping.ServerPath),
              CurrentUserID,
              this.map.CurrentUserFileSpaceFolder,
              this.itemStateProvider);
        }

        private LinkedFolder CreateLinkedFolderInternal(Guid id, PathMapping pathMapping, ServerPath linkPath)
        {
            Guard.NotNull(pathMapping, "pathMapping");

            // A linked folder must sit directly under the sync folder. With a sync folder at /a, a
            // link path /a/b passes, and /a/b/c throws because its parent is /a/b.
            if (this.map.SyncFolder == null)
            {
                throw new ItemException("Sync folder is not set.");
            }

            if (linkPath.Parent != this.map.SyncFolder.ServerPath)
            {
                throw new ItemException("Link path should be a child of sync folder.");
            }

            var linkedFolder = new LinkedFolder(
                id,
                pathMapping,
                !this.supportedPathsManager.IsPathSupported(pathMapping.ServerPath),
                CurrentUserID,
                linkPath,
                this.map.SyncFolder,
                this.itemStateProvider);
            return linkedFolder;
        }

        private IInternalItem CreateItemInternal(
          Guid id, PathMapping pathMapping, FileSystemEntryType type, IInternalFolder parentFolder)
        {
            Guard.NotNull(pathMapping, "pathMapping");
            Guard.NotNull(parentFolder, "parentFolder");

            // When the item is a direct server child of the parent, only its own name is checked,
            // and it also inherits the parent's unsupported flag. Otherwise the whole server path
            // is checked. For example, a child of an unsupported folder is unsupported even if its
            // name is valid.
            bool hasUnsupportedServerPath = parentFolder.PathMapping.ServerPath.Equals(pathMapping.ServerPath.Parent)
                ? parentFolder.HasUnsupportedServerPath ||
                  !this.supportedPathsManager.IsPathNameSupported(pathMapping.ServerPath.Name)
                : !this.supportedPathsManager.IsPathSupported(pathMapping.ServerPath);

            // The parent is used as the file space when it is one itself. Otherwise the parent's
            // containing file space is used.
            FileSpace fileSpace = parentFolder as FileSpace ?? parentFolder.ContainingFileSpace;

            IInternalItem newItem;
            switch (type)
            {
                case FileSystemEntryType.File:
                    newItem = new File(id, pathMapping, hasUnsupportedServerPath, CurrentUserID, parentFolder, fileSpace, this.itemStateProvider);
                    break;
                case FileSystemEntryType.Folder:
                    newItem = new Folder(id, pathMapping, hasUnsupportedServerPath, CurrentUserID, parentFolder, fileSpace, this.itemStateProvider);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }

            return newItem;
        }

        /// <summary>
        /// Factory method that creates non persisted item composed of <code>pathMapping</code>, <code>id</code>, <code>type</code>
        /// and parent folder <code>fileSpaceID</code> combination.
        /// The method checks specified values on the fly and adjust the parent folder accordingly.
        /// </summary>
        private IInternalItem CreateItemInternal(
            Guid id, PathMapping pathMapping, Guid fileSpaceID, FileSystemEntryType type,
            ItemVersionState localVersionState, ItemVersionState serverVersionState)
        {
            // This throws both when the ID is unknown and when it belongs to an item that is not a
            // FileSpace.
            var fileSpace = this.map.FindItem(fileSpaceID) as FileSpace;
            if (fileSpace == null)
            {
                throw new ItemException("Cannot find file space " + fileSpaceID);
            }

            ServerPath parentServerPath = pathMapping.ServerPath.Parent;
            if (parentServerPath == null)
            {
                throw new ItemException("Cannot get parent path.", pathMapping.ServerPath);
            }

            IInternalFolder parent = null;

            // Candidates are mapped folders at the parent server path within this file space. With
            // one candidate it is taken as is. With several, the first one whose local and server
            // states suit the child's states wins. With none, parent stays null.
            var candidates = this.map.FindItems<IInternalFolder>(parentServerPath, fileSpace.ServerFileSpacePath)
                .Where(x => x.ServerVersion.IsMapped).ToList();
            if (candidates.Count == 1)
            {
                parent = candidates[0];
            }
            else if (candidates.Count > 1)
            {
                parent = candidates.FirstOrDefault(
                    p => CanParentHaveThatState(localVersionState, p.LocalVersionState) &&
                         CanParentHaveThatState(serverVersionState, p.ServerVersionState));
            }

            // The fallback uses the mapped folder at the parent of the local path. It runs only
            // when the server-side search found nothing and the item has a local path.
            if (parent == null && pathMapping.LocalPath != (LocalPath) null)
            {
                // We cannot find server with that server path. Probably we can find folder by local path. Try to find one.
                parent = this.map.FindMappedItem<IInternalFolder>(pathMapping.LocalPath.Parent);
            }

            if (parent == null)
            {
                throw new ItemException("Cannot find mapped parent folder by local or server path.", parentServerPath);
            }

            return this.CreateItemInternal(id, pathMapping, type, parent);
        }

        private void AfterItemCreated(IInternalItem item)
        {
            Guard.NotNull(item, "item");

            // Special folders are recorded in the map's dedicated slots before the general
            // AddItem. A TopLevelFolder needs a top-level name on its server path here.
            if (item is CurrentUserFileSpaceFolder)
            {
                this.map.SetCurrentUserFileSpace((CurrentUserFileSpaceFolder) item);
            }
            else if (item is TopLevelFolder)
            {
                this.map.SetTopLevelFolder((TopLevelFolder)item, item.ServerPath.TopLevelFolderName.Value);
            }
            else if (item is LinkedFolder)
            {
                this.map.AddLinkedFolder((LinkedFolder) item);
            }

            if (item.ParentFolder != null)
            {
                item.ParentFolder.AddChild(item);
            }

            this.map.AddItem(item);

            Folder folder = item as Folder;
            // Only Folder instances with a local path are bound. The mapping takes the folder's
            // effective server path, so the two stay consistent.
            if (folder != null && folder.LocalPath != null)
            {
                Mapping mapping = this.map.FindMappingByLocalPath(item.LocalPath);
                if (mapping != null)
                {
                    mapping.EffectiveServerPath = folder.EffectiveServerPath;
                    folder.Mapping = mapping;
                }
            }

            // Every newly created item starts in Initial, including ones loaded from a DTO.
            item.State = ItemState.Initial;

            // Name conflicts are refreshed for every item. The ignore and policy flags are
            // refreshed only for items with a local path.
            this.nameConflictManager.UpdateNameConflicts(item);
            if (item.LocalPath != (LocalPath) null)
            {
                // The ignore flag is set before the policy is checked, because
                // RefreshDoesMatchPolicy reads it.
                this.RefreshIsIgnored(item);
                this.RefreshDoesMatchPolicy(item);
            }
        }

        private void RefreshIsIgnored(IInternalItem item)
        {
            item.IsIgnored = this.fileSystemEntryFilter.ShouldIgnore(item);
        }

        private void RefreshDoesMatchPolicy(IInternalItem item)
        {
            // An ignored item keeps whatever DoesMatchPolicy value it already had.
            if (item.IsIgnored)
            {
                Logger.Debug("Item '{0}' is ignored due to file system filtering.", item.ServerPath);
                return;
            }

            // The kind passed to the schedule provider is Folder for any IInternalFolder,
            // including special folders, and File otherwise.
            item.DoesMatchPolicy = this.syncScheduleProvider.DoesItemMatchPolicy(new SyncableItem(item.PathMapping, item.EffectiveServerPath, item is IInternalFolder ? FileSystemEntryType.Folder : FileSystemEntryType.File));
        }
    }
}
