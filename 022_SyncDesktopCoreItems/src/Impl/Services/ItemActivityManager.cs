namespace Sync.Desktop.Core.Items.Impl.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using NLog;

    using Sync.Common.Contracts;
    using Sync.Common.Utils.Extensions;

    using Sync.Desktop.Core.Common.Threading;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Impl.Entities;
    using Sync.Desktop.Core.Items.Queries;
    using Sync.Desktop.Core.Items.StateMachine;

    internal class ItemActivityManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ItemMap map;

        private readonly ItemProcessingManager itemProcessingManager;

        private readonly ItemUpdater updater;

        private readonly LockManager lockManager;

        public ItemActivityManager(ItemMap map, ItemProcessingManager itemProcessingManager, ItemUpdater updater, LockManager lockManager)
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(itemProcessingManager, "itemProcessingManager");
            Guard.NotNull(updater, "updater");
            Guard.NotNull(lockManager, "lockManager");

            this.map = map;
            this.itemProcessingManager = itemProcessingManager;
            this.updater = updater;
            this.lockManager = lockManager;
        }

        /// <summary>
        /// Starts an activity on the specified item key.
        /// </summary>
        /// <typeparam name="TPath">The type of path key used to find the item.</typeparam>
        /// <param name="itemKey">The key of the item for which to start the activity.</param>
        /// <param name="startInfo">Information about the activity to start.</param>
        /// <returns>The item for which the activity was started, or <c>null</c> if the activity was not started.</returns>
        public IInternalItem StartActivity<TPath>(ItemKeyBase<TPath> itemKey, ItemActivityStartInfo startInfo)
            where TPath : Sync.Common.Entities.FileSystem.Path
        {
            Guard.NotNull(itemKey, "itemKey");
            Guard.NotNull(startInfo, "startInfo");

            var item = map.FindMappedItem(itemKey);
            if (item == null || !item.TryStartActivity(startInfo))
            {
                return null;
            }

            return item;
        }

        /// <summary>
        /// Starts an activity on items matching the specified query.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <param name="query">The query used to find the queued items for which to start the activity.</param>
        /// <param name="startInfo">Information about the activity to start.</param>
        /// <returns>The list of items for which the activity was started.</returns>
        public IInternalItem[] StartActivity<T>(IItemQueryWithOptions<T> query, ItemActivityStartInfo startInfo) where T : class, IItem
        {
            Guard.NotNull(query, "query");
            Guard.NotNull(startInfo, "startInfo");

            var items = map
                .FindItems(query.CombineWith(
                    ItemQueries.Create()
                    .Where(item => ((IInternalItem)item).CanStartActivity(startInfo)).Build()))
                .ToArray();

            if (items.Any())
            {
                this.lockManager.EnterLock(LockMode.Memory);
                try
                {
                    items.ForEach(item => item.StartActivity(startInfo));
                }
                finally
                {
                    this.lockManager.ExitLock(LockMode.Memory);
                }
            }

            return items;
        }

        /// <summary>
        /// Starts an activity on queued items.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <param name="itemState">The current queue state.</param>
        /// <param name="maxItems">The maximum number of items to process.</param>
        /// <param name="startInfo">Information about the activity to start.</param>
        /// <returns>The list of items for which the activity was started.</returns>
        public IInternalItem[] StartActivity<T>(ItemState itemState, int maxItems, ItemActivityStartInfo startInfo) where T : class, IItem
        {
            Guard.NotNull(startInfo, "startInfo");

            var items =
                itemProcessingManager.GetItemsToProcess(itemState)
                    .OfType<T>()
                    .Where(item => ((IInternalItem)item).CanStartActivity(startInfo))
                    .Take(maxItems)
                    .Cast<IInternalItem>()
                    .ToArray();

            if (items.Any())
            {
                this.lockManager.EnterLock(LockMode.Memory);
                try
                {
                    items.ForEach(item => item.StartActivity(startInfo));
                }
                finally
                {
                    this.lockManager.ExitLock(LockMode.Memory);
                }
            }

            return items;
        }

        /// <summary>
        /// Starts an activity on queued items.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <typeparam name="TKey">The type of the ordering key field.</typeparam>
        /// <param name="itemState">The current queue state.</param>
        /// <param name="maxItems">The maximum number of items to process.</param>
        /// <param name="startInfo">Information about the activity to start.</param>
        /// <param name="ordering">An ordering callback for the list of queued items.</param>
        /// <returns>The list of items for which the activity was started.</returns>
        public IInternalItem[] StartActivity<T, TKey>(ItemState itemState, int maxItems, ItemActivityStartInfo startInfo, Func<T, TKey> ordering) where T : class, IItem
        {
            Guard.NotNull(startInfo, "startInfo");

            var items =
                itemProcessingManager.GetItemsToProcess(itemState)
                    .OfType<T>()
                    .Where(item => ((IInternalItem)item).CanStartActivity(startInfo))
                    .OrderBy(ordering)
                    .Take(maxItems)
                    .Cast<IInternalItem>()
                    .ToArray();

            if (items.Any())
            {
                this.lockManager.EnterLock(LockMode.Memory);
                try
                {
                    items.ForEach(item => item.StartActivity(startInfo));
                }
                finally
                {
                    this.lockManager.ExitLock(LockMode.Memory);
                }
            }

            return items;
        }

        /// <summary>
        /// Completes an activity.
        /// </summary>
        /// <param name="itemID">The ID of the item for which to complete the activity.</param>
        /// <param name="completionInfo">Information about the activity to complete.</param>
        public void CompleteActivity(Guid itemID, ItemActivityCompletionInfo completionInfo)
        {
            Guard.NotNull(completionInfo, "completionInfo");

            this.InternalCompleteActivity(itemID, completionInfo);
        }

        /// <summary>
        /// Completes an activity.
        /// </summary>
        /// <param name="itemIDs">The list of IDs of the items for which to complete the activity.</param>
        /// <param name="completionInfo">Information about the activity to complete.</param>
        public void CompleteActivity(IEnumerable<Guid> itemIDs, ItemActivityCompletionInfo completionInfo)
        {
            Guard.NotNull(itemIDs, "itemIDs");
            Guard.NotNull(completionInfo, "completionInfo");

            itemIDs.ForEach(itemID => this.InternalCompleteActivity(itemID, completionInfo));
        }

        /// <summary>
        /// Gets the pending delete count.
        /// </summary>
        /// <param name="startInfo">The activity start info.</param>
        /// <param name="maxItems">The maximum number of items.</param>
        /// <returns>The number of items pending deletion.</returns>
        public int GetPendingDeleteCount(ItemActivityStartInfo startInfo, int maxItems)
        {
            return this.GetItemsToDelete(startInfo).Take(maxItems).Count();
        }

        /// <summary>
        /// Starts the server delete activity.
        /// </summary>
        /// <param name="startInfo">The start information.</param>
        /// <returns>The list of items for which the activity was started.</returns>
        public IInternalItem[] StartServerDeleteActivity(ItemActivityStartInfo startInfo)
        {
            var items = this.GetItemsToDelete(startInfo).ToArray();

            if (items.Any())
            {
                this.lockManager.EnterLock(LockMode.Memory);
                try
                {
                    items.ForEach(item => item.StartActivity(startInfo));
                }
                finally
                {
                    this.lockManager.ExitLock(LockMode.Memory);
                }
            }

            return items;
        }

        /// <summary>
        /// Starts the local delete activity.
        /// </summary>
        /// <param name="startInfo">The start information.</param>
        /// <param name="maxItems">The maximum number of items.</param>
        /// <returns>The list of items for which the activity was started.</returns>
        public IInternalItem[] StartLocalDeleteActivity(ItemActivityStartInfo startInfo, int maxItems)
        {
            var items = this.GetItemsToDelete(startInfo).Take(maxItems).ToArray();

            if (items.Any())
            {
                this.lockManager.EnterLock(LockMode.Memory);
                try
                {
                    items.ForEach(item => item.StartActivity(startInfo));
                }
                finally
                {
                    this.lockManager.ExitLock(LockMode.Memory);
                }
            }

            return items;
        }

        /// <summary>
        /// Starts the resolve name conflict activity.
        /// </summary>
        /// <param name="startTime">The start time of the activity.</param>
        /// <param name="retryDelay">The amount of time to wait before trying again if the activity fails.</param>
        /// <returns>The item for which the activity was started, or <c>null</c> if the activity was not started.</returns>
        public IInternalItem StartResolveNameConflictActivity(TimeSpan startTime, TimeSpan retryDelay)
        {
            Guard.Requires(startTime > TimeSpan.Zero, "startTime", "startTime > TimeSpan.Zero");
            Guard.Requires(retryDelay >= TimeSpan.Zero, "retryDelay", "retryDelay >= TimeSpan.Zero");

            var startInfo = new ItemActivityStartInfo(ItemActivityType.ResolveNameConflict, startTime, retryDelay);

            var item = this.map.CurrentUserFileSpaceFolder
                .GetDescendants(TraversalDirection.Down)
                .FirstOrDefault(i => ShouldResolveNameConflict(i, startInfo));

            if (item != null)
            {
                this.lockManager.EnterLock(LockMode.Memory);
                try
                {
                    item.StartActivity(startInfo);
                }
                finally
                {
                    this.lockManager.ExitLock(LockMode.Memory);
                }

                return item;
            }

            return null;
        }

        private static bool ShouldDelete(IInternalItem item, ItemActivityStartInfo startInfo)
        {
            var deleteVersion = (startInfo.ActivityType == ItemActivityType.DeleteFromServer) ? ItemVersionType.Base : ItemVersionType.Local;

            if (!(item.State == ItemState.ShouldDeleteLocally && deleteVersion == ItemVersionType.Local) &&
                !(item.State == ItemState.ShouldDeleteFromServer && deleteVersion == ItemVersionType.Base))
            {
                return false;
            }

            // If an item is being unmapped, we need to stop before deleting all of its children so they don't all go to cloud.
            var containingFolder = item.ContainingFileSpace as LinkedFolder;
            if (deleteVersion == ItemVersionType.Local && containingFolder != null && containingFolder.State == ItemState.ShouldUnmap)
            {
                return false;
            }

            return item.CanStartActivity(startInfo);
        }

        private static bool ShouldResolveNameConflict(IInternalItem item, ItemActivityStartInfo startInfo)
        {
            return (item.State == ItemState.ShouldResolveNameConflict) && item.CanStartActivity(startInfo);
        }

        private void InternalCompleteActivity(Guid itemID, ItemActivityCompletionInfo completionInfo)
        {
            var mapping = map.FindItem(itemID);
            if (mapping == null)
            {
                Logger.Debug("Cannot complete activity for '{0}' - Item not found", itemID);
                return;
            }

            Logger.Trace("Completing activity '{0}' for '{1}' ({2})", completionInfo.ActivityType, mapping.PathMapping, mapping.ID);

            mapping.CompleteActivity(completionInfo);
            this.updater.CompleteActivity(mapping, completionInfo);
        }

        /// <summary>
        /// Gets a list of items that are in a state to be deleted, sorted by depth, deepest first.
        /// </summary>
        /// <param name="startInfo">The activity start info.</param>
        /// <returns>An ordered list of items in the <see cref="ItemState.ShouldDeleteFromServer"/> or <see cref="ItemState.ShouldDeleteLocally"/> state.</returns>
        private IEnumerable<IInternalItem> GetItemsToDelete(ItemActivityStartInfo startInfo)
        {
            var deleteState = (startInfo.ActivityType == ItemActivityType.DeleteFromServer) ? ItemState.ShouldDeleteFromServer : ItemState.ShouldDeleteLocally;

            var items = this.itemProcessingManager.GetItemsToProcess(deleteState).OrderByDescending(i => i.LocalPath.SegmentCount).Where(i => ShouldDelete(i, startInfo));

            var deletedItemIDs = new HashSet<Guid>();

            // A folder is only returned once all of its children that still exist on the side being deleted from have been returned.
            foreach (var item in items)
            {
                var folder = item as IInternalFolder;
                if (folder != null)
                {
                    if (!deletedItemIDs.IsSupersetOf(folder.Children.Where(child => (startInfo.ActivityType == ItemActivityType.DeleteFromServer) ? child.ServerVersion.State == ItemVersionState.Exists : child.LocalVersion.State == ItemVersionState.Exists).Select(child => child.ID)))
                    {
                        continue;
                    }
                }

                deletedItemIDs.Add(item.ID);
                yield return item;
            }
        }
    }
}
