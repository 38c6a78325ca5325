using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Entities;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl.TaskAggregation {
    /// <summary>
    /// Aggregator that gets each item, sortet by segment count,
    /// and checks if it is rooted or not, and if of the latter is,
    /// it roots it and all it's children (properly)
    /// </summary>
    internal class ItemSubTreeAggregator {
        /// <summary>
        /// Contains whole subTree of each "root" efectively organizing them
        /// </summary>
        private readonly IDictionary<ServerPath, SortedSet<ItemDto>> rootedItems = new Dictionary<ServerPath, SortedSet<ItemDto>>();

        /// <summary>
        /// Contains items that were already processed, but put here
        /// for history/debug sakes
        /// </summary>
        private readonly IDictionary<ServerPath, SortedSet<ItemDto>> processedItems = new Dictionary<ServerPath, SortedSet<ItemDto>>();

        /// <summary>
        /// Comparer for ItemDto's to use
        /// </summary>
        private readonly IComparer<ItemDto> itemBySegmentsComparer;

        /// <summary>
        /// Manager for items, for obvious reasons
        /// </summary>
        private readonly IItemManager itemManager;

        /// <summary>
        /// The actual path we're checking
        /// </summary>
        private ServerPath checkedItemPath;

        /// <summary>
        /// Revisions of filespaces, to avoid deleteion of some items when their filespace was deleted in
        /// the meantime
        /// </summary>
        private readonly IDictionary<ServerPath, long> fileSpaceRevisions = new Dictionary<ServerPath, long>();

        /// <summary>
        /// Items ignored because they no longer need deletion
        /// </summary>
        private List<ItemDto> ignoredItems = new List<ItemDto>();
        
        /// <summary>
        /// Initializes new isntance
        /// </summary>
        public ItemSubTreeAggregator(SortedSet<ItemDto> itemsToExecuteDeletionSorted,
                                     IItemManager itemManager,
                                     IComparer<ItemDto> itemBySegmentsComparer) {
            this.itemManager = itemManager;
            this.itemBySegmentsComparer = itemBySegmentsComparer;

            CheckItems(itemsToExecuteDeletionSorted);
        }

        /// <summary>
        /// Indicates if the aggregator got no <see cref="rootedItems"/>
        /// </summary>
        public bool IsEmpty {
            get { return !rootedItems.Keys.Any(); }
        }

        public IDictionary<ServerPath, SortedSet<ItemDto>> ProcessedItems {
            get { return processedItems; }
        }

        /// <summary>
        /// Read-only property containing items that were ignored during calculations
        /// </summary>
        public IEnumerable<ItemDto> IgnoredItems {
            get { return ignoredItems; }
        }

        /// <summary>
        /// Gets checked root at given path
        /// </summary>
        public ItemDeletionInfo PopCheckedRoot() {            
            if(checkedItemPath == null)
                return null;

            var rootItem = rootedItems[checkedItemPath].First();
            processedItems.Add(checkedItemPath, rootedItems[checkedItemPath]);
            rootedItems.Remove(checkedItemPath);
            
            checkedItemPath = null;

            return new ItemDeletionInfo(rootItem, fileSpaceRevisions[rootItem.ServerFileSpacePath]);
        }

        /// <summary>
        /// Checks the next rooted items if any are left and returns the items ignored meanwhile
        /// </summary>
        public IEnumerable<ItemDto> CheckAndGetIgnoredItems() {
            if(!IsEmpty)
                CheckItems(rootedItems[rootedItems.Keys.First()]);

            var result = ignoredItems;
            ignoredItems = new List<ItemDto>();

            return result;
        }

        /// <summary>
        /// Checks provided organized items against already rooted ones
        /// sets up new checked item and discovered subTree root, then deals
        /// with errores that occured during the process
        /// </summary>
        private void CheckItems(SortedSet<ItemDto> itemsToExecuteDeletionSorted) {
            rootedItems.Remove(itemsToExecuteDeletionSorted.First().PathMapping.ServerPath);

            var result = RootItemsToDelete(itemsToExecuteDeletionSorted);
            foreach (var path in result.RootedItems.Keys)
            {
                rootedItems.Add(path, result.RootedItems[path]);
            }

            result.FileSpaceRevisions.ForEach(revision => fileSpaceRevisions[revision.Key] = revision.Value);
            ignoredItems = result.IgnoredItems;

            checkedItemPath = rootedItems.Keys.FirstOrDefault();
        }

        /// <summary>
        /// Organizes given items to be put in already rooted datastructure 
        /// without any violations against SubTree rule
        /// </summary>
        private RootingResult RootItemsToDelete(SortedSet<ItemDto> itemsToExecuteDeletionSorted) {
            var processingResult = new Dictionary<ServerPath, SortedSet<ItemDto>>();
            var ignoredItems = new List<ItemDto>();
            var fileSpaceRevisions = new Dictionary<ServerPath, long>();
            
            using (itemManager.AcquireLock(Sync.Desktop.Core.Common.Threading.LockMode.Exclusive)) {
                foreach (var item in itemsToExecuteDeletionSorted) {
                    /* <synopsis>
                     *  Item was deleted locally in the meantime
                     *  (potentially initiated by us, we cannot be sure)
                     * </synopsis>
                     * <actions>
                     *  Ignore
                     * </actions>
                     */
                    if (!IsItemDeletionNeeded(item)) {
                        ignoredItems.Add(item);
                        continue;
                    }

                    if (!processingResult.Any(ri => item.PathMapping.ServerPath.IsDescendant(ri.Key))) {
                        processingResult.Add(item.PathMapping.ServerPath, new SortedSet<ItemDto>(itemBySegmentsComparer) {
                                                                              item
                                                                          });
                    } else {
                        processingResult.Single(ri => item.PathMapping.ServerPath.IsDescendant(ri.Key)).Value.Add(item);
                    }

                    if(!fileSpaceRevisions.ContainsKey(item.ServerFileSpacePath))
                        fileSpaceRevisions.Add(item.ServerFileSpacePath, itemManager.GetServerFileSpaceRevision(item.ServerFileSpacePath));
                }
            }

            return new RootingResult(ignoredItems, processingResult, fileSpaceRevisions);
        }

        /// <summary>
        /// Checks if the item to process it's deletion still exists
        /// and is suitable for deletions (assumes the item will not be renamed/moved/changed before deletion)
        /// </summary>
        private bool IsItemDeletionNeeded(ItemDto itemDto) {
            var currentItem = itemManager.FindItem(itemDto.ID);
            return currentItem != null && currentItem.State.IsOneOf(ItemState.DeletionOnServerStarted, ItemState.DeletionScanned, ItemState.DeletionOnServerInterrupted);
        }
    }
}
