using Foundation;

namespace Sync.Desktop.Mac
{
    partial class SetupStepListItemViewController
    {
        [Outlet]
        private AppKit.NSImageView activeImage { get; set; }

        [Outlet]
        private AppKit.NSImageView passiveImage { get; set; }

        [Outlet]
        private AppKit.NSTextField stepTitle { get; set; }

        private void ReleaseDesignerOutlets ()
        {
            if (activeImage != null) {
                activeImage.Dispose ();
                activeImage = null;
            }

            if (passiveImage != null) {
                passiveImage.Dispose ();
                passiveImage = null;
            }

            if (stepTitle != null) {
                stepTitle.Dispose ();
                stepTitle = null;
            }
        }
    }
}
