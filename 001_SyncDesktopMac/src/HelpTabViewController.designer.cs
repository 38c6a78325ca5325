using AppKit;
using Foundation;
using ObjCRuntime;

namespace Sync.Desktop.Mac
{
    [Register("HelpTabViewController")]
    partial class HelpTabViewController
    {
        [Outlet]
        AppKit.NSTextField copyRightLabel { get; set; }

        [Outlet]
        AppKit.NSButton endUserLicenceAgreementButton { get; set; }

        [Outlet]
        AppKit.NSButton helpButton { get; set; }

        [Outlet]
        AppKit.NSButton openSourceNoticeButton { get; set; }

        [Outlet]
        AppKit.NSButton privacyPolicyButton { get; set; }

        [Outlet]
        AppKit.NSButton sendDiagnosticReportButton { get; set; }

        [Outlet]
        AppKit.NSButton sendFeedBackButton { get; set; }

        [Outlet]
        AppKit.NSButton showSyncIssuesButton { get; set; }

        [Outlet]
        AppKit.NSTextField versionInfoLabel { get; set; }

        [Action ("endUserLicenceAgreementButtonClicked:")]
        partial void endUserLicenceAgreementButtonClicked(AppKit.NSButton sender);

        [Action ("helpButtonClicked:")]
        partial void helpButtonClicked(AppKit.NSButton sender);

        [Action ("openSourceNoticeButtonClicked:")]
        partial void openSourceNoticeButtonClicked(AppKit.NSButton sender);

        [Action ("privacyPolicyButtonClicked:")]
        partial void privacyPolicyButtonClicked(AppKit.NSButton sender);

        [Action ("sendDiagnosticReportButtonClicked:")]
        partial void sendDiagnosticReportButtonClicked(AppKit.NSButton sender);

        [Action ("sendFeedBackButtonClicked:")]
        partial void sendFeedBackButtonClicked(AppKit.NSButton sender);

        [Action ("showSyncIssues:")]
        partial void showSyncIssues (Foundation.NSObject sender);



        private void ReleaseDesignerOutlets()
        {
            if (copyRightLabel != null) {
                copyRightLabel.Dispose ();
                copyRightLabel = null;
            }

            if (showSyncIssuesButton != null)
            {
                showSyncIssuesButton.Dispose();
                showSyncIssuesButton = null;
            }

            if (endUserLicenceAgreementButton != null) {
                endUserLicenceAgreementButton.Dispose ();
                endUserLicenceAgreementButton = null;
            }

            if (helpButton != null) {
                helpButton.Dispose ();
                helpButton = null;
            }

            if (openSourceNoticeButton != null) {
                openSourceNoticeButton.Dispose ();
                openSourceNoticeButton = null;
            }

            if (privacyPolicyButton != null) {
                privacyPolicyButton.Dispose ();
                privacyPolicyButton = null;
            }

            if (sendDiagnosticReportButton != null) {
                sendDiagnosticReportButton.Dispose ();
                sendDiagnosticReportButton = null;
            }    

            if (sendFeedBackButton != null) {
                sendFeedBackButton.Dispose ();
                sendFeedBackButton = null;
            }
            
            if (versionInfoLabel != null) {
                versionInfoLabel.Dispose ();
                versionInfoLabel = null;
            }
        }
    }
}
