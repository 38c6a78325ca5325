using Foundation;

namespace Sync.Desktop.Mac
{
    partial class SyncFolderLocationSetupStepViewController
    {
        [Outlet]
        private AppKit.NSPathControl PathSelector { get; set; }

        [Outlet]
        private AppKit.NSTextField ValidationErrorMessage { get; set; }

        [Outlet]
        private AppKit.NSTextField WordingLabel { get; set; }

        private void ReleaseDesignerOutlets ()
        {
            if (ValidationErrorMessage != null) {
                ValidationErrorMessage.Dispose ();
                ValidationErrorMessage = null;
            }

            if (PathSelector != null) {
                PathSelector.Dispose ();
                PathSelector = null;
            }

            if (WordingLabel != null) {
                WordingLabel.Dispose ();
                WordingLabel = null;
            }
        }
    }
}
