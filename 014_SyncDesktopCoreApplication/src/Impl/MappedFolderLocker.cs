/*
 * Keeps the local folder of each sync mapping locked through the file system while the service
 * runs. Start locks the folder of every mapping returned by the item manager, and stop unlocks the
 * same set. A removed mapping's folder is unlocked at once. A changed mapping is not locked
 * immediately: its path is queued in pathsToLock under lockObject, and the folder is locked only
 * when an item-change event reports a Root item at that path, after which the path leaves the
 * queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Events;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Application.Impl
{
    public class MappedFolderLocker : Service, IMappedFolderLocker
    {
        private readonly IItemManager itemManager;
        private readonly IFileSystem fileSystem;
        private readonly object lockObject = new object();
        /// <summary>
        /// Paths of changed mappings still waiting for their Root item. It is read and written only
        /// while holding lockObject, because the mapping and item events can arrive on different
        /// threads.
        /// </summary>
        private readonly List<LocalPath> pathsToLock = new List<LocalPath>();

        public MappedFolderLocker(IItemManager itemManager, IFileSystem fileSystem)
        {
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(fileSystem, "fileSystem");

            this.itemManager = itemManager;
            this.fileSystem = fileSystem;

            itemManager.ItemChanged += ItemManagerOnItemChanged;
            itemManager.MappingChanged += ItemManagerOnMappingChanged;
            itemManager.MappingRemoved += ItemManagerOnMappingRemoved;
        }

        #region Service implementation

        protected override void DoStart()
        {
            foreach (MappingDto mappingDto in this.itemManager.GetMappings())
            {
                this.fileSystem.LockFolder(mappingDto.LocalPath);
            }
        }

        protected override void DoStop()
        {
            foreach (MappingDto mappingDto in this.itemManager.GetMappings())
            {
                this.fileSystem.UnlockFolder(mappingDto.LocalPath);
            }
        } 
        #endregion

        private void ItemManagerOnMappingChanged(object sender, MappingChangedEventArgs mappingChangedEventArgs)
        {
            lock (this.lockObject)
            {
                LocalPath localPath = mappingChangedEventArgs.Mapping.LocalPath;
                // A mapping that changes twice before its Root item appears is queued only once,
                // so one Root event clears it.
                if (!this.pathsToLock.Contains(localPath))
                {
                    // ItemChanged is attached when the queue goes from empty to non-empty and
                    // detached when it empties again, which pairs with the removal step in
                    // ItemManagerOnItemChanged.
                    if (!this.pathsToLock.Any())
                    {
                        this.itemManager.ItemChanged += this.ItemManagerOnItemChanged;
                    }

                    this.pathsToLock.Add(localPath);
                }
            }
        }

        private void ItemManagerOnItemChanged(object sender, ItemChangedEventArgs itemChangedEventArgs)
        {
            lock (this.lockObject)
            {
                // Any item that is not in the Root state, or whose local path is not queued, is
                // ignored.
                if (itemChangedEventArgs.Item.State != ItemState.Root
                    || !this.pathsToLock.Contains(itemChangedEventArgs.Item.PathMapping.LocalPath))
                {
                    return;
                }
            }

            // The folder is locked outside lockObject, so other event handlers are not blocked
            // during the file system call; the path is removed only after the lock call returns.
            this.fileSystem.LockFolder(itemChangedEventArgs.Item.PathMapping.LocalPath);

            lock (this.lockObject)
            {
                this.pathsToLock.Remove(itemChangedEventArgs.Item.PathMapping.LocalPath);
                if (!this.pathsToLock.Any())
                {
                    this.itemManager.ItemChanged -= this.ItemManagerOnItemChanged;
                }
            }
        }

        private void ItemManagerOnMappingRemoved(object sender, MappingRemovedEventArgs mappingRemovedEventArgs)
        {
            this.fileSystem.UnlockFolder(mappingRemovedEventArgs.Mapping.LocalPath);
        }
    }
}
