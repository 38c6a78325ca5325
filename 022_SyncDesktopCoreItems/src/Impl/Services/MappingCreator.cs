/*
 * Records a new mapping between a local path and a server path, then re-links existing items to
 * it. If a mapped folder already exists at the server path in that file space, the folder and the
 * mapping share an effective server path. The folder and every item under it whose local path
 * should change under the mapping get a new path mapping, are re-indexed in the map, and have
 * their ignore flag, policy flag and name conflicts refreshed before being marked for
 * recalculation. The ignore and policy helpers here repeat the ones in ItemFactory, so both keep
 * the same rules.
 */
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items.Impl.Services
{
    /// <summary>
    /// All logic related to item mapping processing is concentrated in this class.
    /// </summary>
    internal sealed class MappingCreator
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ItemMap map;
        private readonly IFileSystemEntryFilter fileSystemEntryFilter;
        private readonly ISyncScheduleProvider syncScheduleProvider;
        private readonly NameConflictManager nameConflictManager;

        public MappingCreator(
            ItemMap map,
            IFileSystemEntryFilter fileSystemEntryFilter,
            ISyncScheduleProvider syncScheduleProvider,
            NameConflictManager nameConflictManager)
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");
            Guard.NotNull(syncScheduleProvider, "syncScheduleProvider");
            Guard.NotNull(nameConflictManager, "nameConflictManager");

            this.map = map;
            this.fileSystemEntryFilter = fileSystemEntryFilter;
            this.syncScheduleProvider = syncScheduleProvider;
            this.nameConflictManager = nameConflictManager;
        }

        /// <summary>
        /// Connects local item to server item.
        /// </summary>
        public Mapping AddMapping(
            LocalPath localPath, ServerPath serverPath, ServerPath fileSpacePath, MappingState mappingState)
        {
            Guard.NotNull(localPath, "localPath");
            Guard.NotNull(serverPath, "serverPath");
            Guard.NotNull(fileSpacePath, "fileSpacePath");

            var mapping = new Mapping(localPath, serverPath, fileSpacePath, mappingState);
            // The mapping is added to the map before the folder lookup, so it is stored even when
            // no folder is found and nothing is re-linked.
            this.map.AddMapping(mapping, true);

            // The lookup is limited to the given file space, so a folder with the same server path
            // in another file space is left alone.
            IInternalFolder folder = this.map.FindMappedItem<IInternalFolder>(serverPath, fileSpacePath);

            // Re-link items in tree.
            if (folder != null)
            {
                // The mapping takes the folder's effective server path, which keeps the two
                // consistent, as in ItemFactory's folder binding.
                mapping.EffectiveServerPath = folder.EffectiveServerPath;

                folder.Mapping = mapping;

                // It is possible that we have items that are connected to local paths currently mapped to the item provided.
                var itemList = folder.GetItemWithDescendants(TraversalDirection.Down).ToList();
                foreach (IInternalItem item in itemList)
                {
                    LocalPath oldLocalPath = item.PathMapping.LocalPath;
                    // The mapping computes where each item should now live locally. Items whose
                    // computed path equals their current one are skipped entirely.
                    LocalPath possibleNewLocalPath = mapping.GetLocalPathByContainedItem(item);

                    // We found some item to be re-mapped.
                    if (possibleNewLocalPath != oldLocalPath)
                    {
                        var newPathMapping = new PathMapping(item.ServerPath, possibleNewLocalPath);
                        item.UpdatePathMapping(newPathMapping);
                        // The map gets the old local path along with the updated item, so the
                        // entry stored under the previous path can be matched.
                        this.map.UpdateItemWithNewLocalPath(item, oldLocalPath);

                        // The ignore flag must be refreshed before the policy flag, because
                        // ignored items skip the policy check. Name conflicts are then recomputed
                        // for the new path.
                        this.RefreshIsIgnored(item);
                        this.RefreshDoesMatchPolicy(item);
                        this.nameConflictManager.UpdateNameConflicts(item);

                        /*
                          Cached values in Folder (TotalSize, ChildrenStatus and all other values)
                          are going to be recalculated on the next call.
                        */

                        item.MarkForRecalculation();
                    }
                }
            }

            return mapping;
        }
        
        private void RefreshIsIgnored(IInternalItem item)
        {
            item.IsIgnored = this.fileSystemEntryFilter.ShouldIgnore(item);
        }

        private void RefreshDoesMatchPolicy(IInternalItem item)
        {
            // An ignored item keeps its previous DoesMatchPolicy value; only a debug line is
            // logged.
            if (item.IsIgnored)
            {
                Logger.Debug("Item '{0}' is ignored due to file system filtering.", item.ServerPath);
                return;
            }

            item.DoesMatchPolicy = this.syncScheduleProvider.DoesItemMatchPolicy(new SyncableItem(item.PathMapping, item.EffectiveServerPath, item is IInternalFolder ? FileSystemEntryType.Folder : FileSystemEntryType.File));
        }
    }
}
