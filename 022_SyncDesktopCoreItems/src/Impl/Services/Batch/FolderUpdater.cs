/*
 * Reconciles one batch of observed file-system entries against the item map for a single top
 * folder. Start refreshes the top folder and records its key as added. Each AddItem call then
 * needs its parent's key to be recorded already, so entries must arrive parent before child.
 * Complete walks the top folder's children and marks each mapped item whose key was never added as
 * nonexistent, descending into added subfolders up to the depth limit.
 */
namespace Sync.Desktop.Core.Items.Impl.Services.Batch
{
    using System.Collections.Generic;
    using System.Linq;
    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Items.Impl.Entities;

    internal abstract class FolderUpdater<TItemKey, TPath> : BatchUpdater, IFolderUpdater<TPath>
        where TItemKey : ItemKeyBase<TPath>
        where TPath : Path
    {
        protected FolderUpdater(FolderUpdateDepth depth, ItemMap map, ItemUpdater updater)
        {
            Guard.NotNull(map, "map");
            Guard.NotNull(updater, "updater");

            this.Map = map;
            this.Updater = updater;
            // Keys seen in this batch; AddItem checks parents against this set, and the completion
            // walk uses it to find mapped children that were not reported.
            this.AddedItems = new HashSet<TItemKey>();

            // OneLevel gives a limit of 1, so only direct children of the top folder are checked;
            // any other depth leaves null, meaning no limit.
            this.MaxDepth = depth == FolderUpdateDepth.OneLevel ? (int?)1 : null;
        }

        protected IInternalFolder TopFolder
        {
            get;
            private set;
        }

        protected ItemMap Map
        {
            get;
            private set;
        }

        protected ItemUpdater Updater
        {
            get;
            private set;
        }

        protected HashSet<TItemKey> AddedItems
        {
            get;
            private set;
        }

        protected int? MaxDepth
        {
            get;
            private set;
        }

        protected abstract ItemVersionType ItemVersionType
        {
            get;
        }

        public void AddItem(TPath path, FileSystemEntryMetadata metadata)
        {
            Guard.NotNull(path, "path");
            Guard.NotNull(metadata, "metadata");

            this.CheckState(BatchUpdaterState.InProcess);

            TItemKey itemKey = this.GetItemKey(path, metadata.Type);
            // The `as` cast gives null both when there is no parent key and when it is of another
            // key type, and both cases throw below.
            TItemKey parentKey = itemKey.GetParentKey() as TItemKey;

            if (parentKey == null)
            {
                throw new ItemException("Cannot get parent key.", path);
            }

            if (!this.AddedItems.Contains(parentKey))
            {
                throw new ItemException("Parent item has not been added.", parentKey.Path);
            }

            this.SetVersionMetadata(path, metadata);
            this.AddedItems.Add(itemKey);
        }

        protected override void DoStart()
        {
            this.TopFolder = this.UpdateTopFolder();
            this.AddedItems.Add(this.GetItemKey(this.TopFolder));
        }

        protected override void DoComplete()
        {
            // The walk starts at depth 1, the top folder's direct children; its keys are
            // materialized before any of them is marked.
            this.GetNonexistentKeys(this.TopFolder, 1).Materialize().ForEach(this.MarkVersionAsNonexistent);
        }

        /// <summary>
        /// Subclasses can override this to exclude items from the nonexistent check; the base
        /// excludes none.
        /// </summary>
        protected virtual bool ShouldIgnoreNonexistentItem(IItem item)
        {
            return false;
        }

        protected abstract IInternalFolder UpdateTopFolder();

        protected abstract void SetVersionMetadata(TPath path, FileSystemEntryMetadata metadata);

        protected abstract void MarkVersionAsNonexistent(TItemKey itemKey);

        protected abstract TItemKey GetItemKey(TPath path, FileSystemEntryType type);

        protected abstract TItemKey GetItemKey(IItem item);

        private IEnumerable<TItemKey> GetNonexistentKeys(IInternalFolder folder, int currentDepth)
        {
            foreach (IInternalItem item in folder.Children)
            {
                if (this.ShouldIgnoreNonexistentItem(item))
                {
                    continue;
                }

                // Items without a mapped version of this updater's version type are skipped, so
                // only mapped items can be marked nonexistent.
                if (!item.GetVersion(this.ItemVersionType).IsMapped)
                {
                    continue;
                }

                TItemKey itemKey = this.GetItemKey(item);

                // A mapped item missing from this batch is yielded, and its subtree is not walked.
                if (!this.AddedItems.Contains(itemKey))
                {
                    yield return itemKey;

                    continue;
                }

                if (!(item is IInternalFolder))
                {
                    continue;
                }

                // With MaxDepth 1, an added folder at depth 1 is not entered, so its children are
                // never checked.
                if (this.MaxDepth != null && currentDepth >= this.MaxDepth)
                {
                    continue;
                }

                foreach (TItemKey nestedItemKey in this.GetNonexistentKeys((IInternalFolder)item, currentDepth + 1))
                {
                    yield return nestedItemKey;
                }
            }
        }
    }
}
