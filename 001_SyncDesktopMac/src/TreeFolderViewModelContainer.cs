/*
 * Wraps a non-null TreeFolderViewModel in an NSObject so AppKit APIs that take native objects can
 * carry it; ViewModel is set only in the constructor.
 */
using Foundation;
using Sync.Common.Contracts;
using Sync.Desktop.Common.UI.FolderTreeContext;

namespace Sync.Desktop.Mac
{
    public class TreeFolderViewModelContainer : NSObject
    {
        public TreeFolderViewModelContainer(TreeFolderViewModel treeFolderViewModel)
        {
            Guard.NotNull(treeFolderViewModel, "treeFolderViewModel");

            this.ViewModel = treeFolderViewModel;
        }

        public TreeFolderViewModel ViewModel { get; private set; }
    }
}
