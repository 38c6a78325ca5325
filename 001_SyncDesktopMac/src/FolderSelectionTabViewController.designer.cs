using System;
using System.CodeDom.Compiler;

using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace Sync.Desktop.Mac
{
    [Register("FolderSelectionTabViewController")]
    public partial class FolderSelectionTabViewController
    {
        [Outlet]
        AppKit.NSButton closeButton { get; set; }

        [Outlet]
        AppKit.NSTextField excludedFilesComment { get; set; }

        [Outlet]
        AppKit.NSTextField excludedFilesTitle { get; set; }

        [Outlet]
        AppKit.NSTextView excludedFileTypesText { get; set; }

        [Outlet]
        AppKit.NSTextField excludedFoldersComment { get; set; }

        [Outlet]
        AppKit.NSTextView excludedFoldersText { get; set; }

        [Outlet]
        AppKit.NSTextField excludedFoldersTitle { get; set; }

        [Outlet]
        AppKit.NSPanel exclusionsView { get; set; }

        [Outlet]
        AppKit.NSScrollView ignoredFilesScroll { get; set; }

        [Outlet]
        AppKit.NSScrollView ignoredFoldersScroll { get; set; }

        [Outlet]
        AppKit.NSTextField selectiveSyncUncheckText { get; set; }

        [Outlet]
        AppKit.NSTextField selelectiveSyncTitleLabel { get; set; }

        [Outlet]
        AppKit.NSTableView topFoldersList { get; set; }

        [Action ("CloseExclusionsView:")]
        partial void CloseExclusionsView(Foundation.NSObject sender);

        [Action ("ShowExclusionsView:")]
        partial void ShowExclusionsView(Foundation.NSObject sender);
        
        private void ReleaseDesignerOutlets()
        {
            if (closeButton != null) {
                closeButton.Dispose ();
                closeButton = null;
            }

            if (excludedFilesComment != null) {
                excludedFilesComment.Dispose ();
                excludedFilesComment = null;
            }

            if (excludedFilesTitle != null) {
                excludedFilesTitle.Dispose ();
                excludedFilesTitle = null;
            }

            if (excludedFileTypesText != null) {
                excludedFileTypesText.Dispose ();
                excludedFileTypesText = null;
            }

            if (excludedFoldersComment != null) {
                excludedFoldersComment.Dispose ();
                excludedFoldersComment = null;
            }

            if (excludedFoldersText != null) {
                excludedFoldersText.Dispose ();
                excludedFoldersText = null;
            }

            if (excludedFoldersTitle != null) {
                excludedFoldersTitle.Dispose ();
                excludedFoldersTitle = null;
            }

            if (exclusionsView != null) {
                exclusionsView.Dispose ();
                exclusionsView = null;
            }

            if (selectiveSyncUncheckText != null) {
                selectiveSyncUncheckText.Dispose ();
                selectiveSyncUncheckText = null;
            }

            if (selelectiveSyncTitleLabel != null) {
                selelectiveSyncTitleLabel.Dispose ();
                selelectiveSyncTitleLabel = null;
            }

            if (topFoldersList != null) {
                topFoldersList.Dispose ();
                topFoldersList = null;
            }

            if (ignoredFilesScroll != null) {
                ignoredFilesScroll.Dispose ();
                ignoredFilesScroll = null;
            }

            if (ignoredFoldersScroll != null) {
                ignoredFoldersScroll.Dispose ();
                ignoredFoldersScroll = null;
            }
        }
    }
}
