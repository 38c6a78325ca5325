/*
 * Serves a tree of folder view models to an NSOutlineView, starting from a single root container
 * set by SetRootNode. Each folder view model is wrapped in one TreeFolderViewModelContainer that
 * is cached and handed back on every later request. This gives the outline view the same object
 * for the same folder each time. SetRootNode must run before the outline view asks for data,
 * because every count and child lookup starts from RootNode.
 */
namespace Sync.Desktop.Mac
{
    using System;
    using System.Collections.Generic;

    using AppKit;
    using Foundation;

    using Sync.Desktop.Common.UI.FolderTreeContext;

    public class FolderListDataSource : NSOutlineViewDataSource
    {
        /// <summary>
        /// Maps each view model to its one wrapper. SetRootNode clears it, and
        /// GetOrCreateViewModelContainer fills it.
        /// </summary>
        private Dictionary<TreeFolderViewModel, TreeFolderViewModelContainer> innerItems =
            new Dictionary<TreeFolderViewModel, TreeFolderViewModelContainer>();

        public FolderListDataSource(IntPtr ptr)
            : base(ptr)
        {
        }

        public FolderListDataSource()
            : base()
        {
        }

        public bool RootHasChildren
        {
            get { return this.RootNode.ViewModel.Folders.Count > 0; }
        }

        public TreeFolderViewModelContainer RootNode { get; private set; }

        public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
        {
            var container = item as TreeFolderViewModelContainer;
            // A null item means the outline view is asking about the top level, which always holds
            // exactly one row: the root.
            return item != null ? container.ViewModel.Folders.Count : 1;
        }

        public void SetRootNode(TreeFolderViewModelContainer root)
        {
            this.RootNode = root;
            // Clearing drops the containers of the previous tree. Re-adding the root means a later
            // lookup of the root's view model returns this same container.
            this.innerItems.Clear();
            this.innerItems.Add(root.ViewModel, root);
        }

        public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
        {
            var container = item as TreeFolderViewModelContainer;
            if (container == null)
            {
                // The only child of the top level is the root itself, whatever the index.
                return this.RootNode;
            }

            var viewModel = container.ViewModel;

            // For example, childIndex 2 takes Folders[2] and returns its cached container,
            // creating it on first use.
            return this.GetOrCreateViewModelContainer(viewModel.Folders[(int)childIndex]);
        }

        public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
        {
            return (item as TreeFolderViewModelContainer).ViewModel.Folders.Count > 0;
        }

        private NSObject GetOrCreateViewModelContainer(TreeFolderViewModel viewModel)
        {
            if (!this.innerItems.ContainsKey(viewModel))
            {
                this.innerItems.Add(viewModel, new TreeFolderViewModelContainer(viewModel));
            }

            return this.innerItems[viewModel];
        }
    }
}
