/*
 * Supplies cell views for a folder outline view by creating one SelectiveSyncCellController per
 * container and reusing it on later requests, so each item keeps the same view. Rows have a fixed
 * height of 24 and selection is refused, so rows only host their cell contents. The root container
 * given to the constructor is used only to tell a cell controller whether its item is the root.
 */
namespace Sync.Desktop.Mac
{
    using System;
    using System.Collections.Generic;

    using AppKit;
    using Foundation;

    using Sync.Desktop.Common.UI.FolderTreeContext;

    [Register("SelectiveSyncOutlineViewDelegate")]
    public class SelectiveSyncOutlineViewDelegate : NSOutlineViewDelegate
    {
        private readonly TreeFolderViewModelContainer rootItem;
        /// <summary>
        /// Caches controllers so repeated GetView calls for the same item return the existing view
        /// rather than building a new one.
        /// </summary>
        private readonly Dictionary<TreeFolderViewModelContainer, SelectiveSyncCellController> storedViewControllers =
            new Dictionary<TreeFolderViewModelContainer, SelectiveSyncCellController>();

        public SelectiveSyncOutlineViewDelegate(TreeFolderViewModelContainer rootItem)
        {
            this.rootItem = rootItem;
        }

        public override NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            // This is a direct cast, so an item of any other type throws InvalidCastException.
            TreeFolderViewModelContainer itemContainer = (TreeFolderViewModelContainer)item;

            return this.GetOrCreateView(itemContainer);
        }

        public override nfloat GetRowHeight(NSOutlineView outlineView, NSObject item)
        {
            return 24f;
        }

        public override bool ShouldSelectItem(NSOutlineView outlineView, NSObject item)
        {
            return false; // we don't want any action when rows are selected
        }

        public override bool SelectionShouldChange(NSOutlineView outlineView)
        {
            // Returning false here and in ShouldSelectItem keeps clicks from changing the
            // selection at all.
            return false; // we don't want any action when rows are selected
        }

        private NSView GetOrCreateView(TreeFolderViewModelContainer container)
        {
            if (!this.storedViewControllers.ContainsKey(container))
            {
                this.storedViewControllers.Add(
                    container,
                    new SelectiveSyncCellController(
                        container,
                        container.ViewModel == this.rootItem.ViewModel))
                    ;
            }

            return this.storedViewControllers[container].View;
        }
    }
}
