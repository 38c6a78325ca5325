using AppKit;
using Foundation;

namespace Sync.Desktop.Mac
{
    [Register("ClientCategorySetupStepViewController")]
    partial class ClientCategorySetupStepViewController
    {
        [Outlet]
        NSTextField corporateDeviceDescription { get; set; }

        [Outlet]
        NSButton corporateDeviceRadioButton { get; set; }

        [Outlet]
        NSTextField personalDeviceDescription { get; set; }

        [Outlet]
        NSButton personalDeviceRadioButton { get; set; }

        [Outlet]
        NSTextField registrationFailedLabel { get; set; }

        [Action("toggleDeviceCategorySelection:")]
        partial void toggleDeviceCategorySelection(NSButton sender);

        void ReleaseDesignerOutlets()
        {
            if (corporateDeviceDescription != null)
            {
                corporateDeviceDescription.Dispose();
                corporateDeviceDescription = null;
            }

            if (corporateDeviceRadioButton != null)
            {
                corporateDeviceRadioButton.Dispose();
                corporateDeviceRadioButton = null;
            }

            if (personalDeviceDescription != null)
            {
                personalDeviceDescription.Dispose();
                personalDeviceDescription = null;
            }

            if (personalDeviceRadioButton != null)
            {
                personalDeviceRadioButton.Dispose();
                personalDeviceRadioButton = null;
            }

            if (registrationFailedLabel != null)
            {
                registrationFailedLabel.Dispose();
                registrationFailedLabel = null;
            }
        }
    }
}
