using AppKit;
using Foundation;

namespace Sync.Desktop.Mac
{
    [Register("BandWidthTabViewController")]
    partial class BandWidthTabViewController
    {
        [Outlet]
        NSTextField downloadRateValue { get; set; }

        [Outlet]
        NSButton limitDownloadRadio { get; set; }

        [Outlet]
        NSTextField limitsValidationWarning { get; set; }

        [Outlet]
        NSBox limitsValidationWarningBox { get; set; }

        [Outlet]
        NSButton limitUploadRadio { get; set; }

        [Outlet]
        NSTextField uploadRateValue { get; set; }

        [Action("toggleDownloadRateLimits:")]
        partial void toggleDownloadRateLimits(NSObject sender);

        [Action("toggleUploadRateLimits:")]
        partial void toggleUploadRateLimits(NSButton sender);

        void ReleaseDesignerOutlets()
        {
            if (downloadRateValue != null)
            {
                downloadRateValue.Dispose();
                downloadRateValue = null;
            }

            if (limitDownloadRadio != null)
            {
                limitDownloadRadio.Dispose();
                limitDownloadRadio = null;
            }

            if (limitsValidationWarning != null)
            {
                limitsValidationWarning.Dispose();
                limitsValidationWarning = null;
            }

            if (limitsValidationWarningBox != null)
            {
                limitsValidationWarningBox.Dispose();
                limitsValidationWarningBox = null;
            }

            if (limitUploadRadio != null)
            {
                limitUploadRadio.Dispose();
                limitUploadRadio = null;
            }

            if (uploadRateValue != null)
            {
                uploadRateValue.Dispose();
                uploadRateValue = null;
            }
        }
    }
}
