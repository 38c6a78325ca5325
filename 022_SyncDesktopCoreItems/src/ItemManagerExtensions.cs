/*
 * Turns item change notifications into awaitable tasks: one helper listens to the manager's change
 * event until a condition holds, and the other waits until a filespace's server revision reaches a
 * target.
 */
using System;
using System.Threading.Tasks;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Items.Events;

namespace Sync.Desktop.Core.Items
{
    public static class ItemManagerExtensions
    {
        public static Task ObserveItemChangedEventAsync(this IItemManager itemManager,
            Predicate<ItemChangedEventArgs> stopCondition)
        {
            Guard.NotNull(itemManager, nameof(itemManager));
            Guard.NotNull(stopCondition, nameof(stopCondition));

            // Handlers are attached and detached through these delegates, and the sender is
            // dropped so callers test only the event data.
            return itemManager.ObserveEventAsync<ItemChangedEventArgs>(
                subscribe: handle => itemManager.ItemChanged += handle,
                unsubscribe: handle => itemManager.ItemChanged -= handle,
                stopCondition: (sender, args) => stopCondition(args)
            );
        }

        public static Task WaitFilespaceRevisionAsync(this IItemManager itemManager,
            ServerPath filespacePath, long revision)
        {
            Guard.NotNull(itemManager, nameof(itemManager));
            Guard.NotNull(filespacePath, nameof(filespacePath));
            Guard.Requires(revision > 0, nameof(revision), "revision > 0");

            var revisionOld = itemManager.GetServerFileSpaceRevision(filespacePath);
            if (revisionOld >= revision)
            {
                return CompletedTask.Success();
            }

            // For example, with target 5 and current 4, each change event rereads the revision,
            // and once it reads 5 or more the task completes.
            var observeTask = ObserveItemChangedEventAsync(itemManager, args =>
            {
                var revisionNew = itemManager.GetServerFileSpaceRevision(filespacePath);
                return revisionNew >= revision;
            });

            // Rechecks after subscribing, so a revision reached between the first read and the
            // subscription still ends the wait at once.
            if (itemManager.GetServerFileSpaceRevision(filespacePath) >= revision)
            {
                return CompletedTask.Success();
            }

            return observeTask;
        }
    }
}
