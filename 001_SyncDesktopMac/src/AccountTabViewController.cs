/*
 * Drives the account tab: it shows the current user's name and the unlink choices, then runs
 * unlinking through a separate window. The unlink button opens unlinkSettingsPanel as a sheet on
 * ParentWindow, and the keep and delete buttons update keepLocalData through toggleUnlinkMode. The
 * panel's unlink button passes that flag, together with the injected unlinker, dialog manager and
 * shutdown manager, to a new UnlinkWindowController and shows it modally. The panel's close button
 * hides the panel and ends the sheet.
 */
namespace Sync.Desktop.Mac
{
    using AppKit;

    using Sync.Common.Contracts;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Mac.Base;
    using Desktop.Common.UI;
    using Desktop.Common.UI.CurrentUserInfoProvider;
    using Desktop.Common.UI.Dialogs;
    using Desktop.Resources;

    using Foundation;

    using Core.Application;

    [Register("AccountTabViewController")]
    public partial class AccountTabViewController : TabItemViewControllerWithParentWindow
    {
        private readonly ICurrentUserInfoProvider currentUserInfoProvider;
        private readonly IApplicationShutdownManager applicationShutdownManager;
        private readonly IDialogManager dialogManager;
        private readonly IUnlinkerWithLocalDataRemoval unlinker;

        /// <summary>
        /// Holds the most recent unlink controller so it stays reachable from this object after
        /// panelUnlinkButtonClicked returns; each click replaces it.
        /// </summary>
        private UnlinkWindowController unlinkWindow;
        /// <summary>
        /// Starts as true, so unlinking keeps local files unless toggleUnlinkMode has seen the keep
        /// button in a state other than On.
        /// </summary>
        private bool keepLocalData = true;

        public AccountTabViewController(
            ICurrentUserInfoProvider currentUserInfoProvider,
            IApplicationShutdownManager applicationShutdownManager,
            IDialogManager dialogManager,
            IUnlinkerWithLocalDataRemoval unlinker) : base("AccountTabView", NSBundle.MainBundle)
        {
            Guard.NotNull(currentUserInfoProvider, "currentUserInfoProvider");
            Guard.NotNull(applicationShutdownManager, "applicationShutdownManager");
            Guard.NotNull(dialogManager, "dialogManager");
            Guard.NotNull(unlinker, "unlinker");

            this.currentUserInfoProvider = currentUserInfoProvider;
            this.applicationShutdownManager = applicationShutdownManager;
            this.dialogManager = dialogManager;
            this.unlinker = unlinker;

            this.Initialize();
        }

        /// <summary>
        /// The cast throws if the loaded nib's root view is not an AccountTabView.
        /// </summary>
        public new AccountTabView View
        {
            get
            {
                return (AccountTabView)base.View;
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // The outlets are filled here and not in the constructor because they are connected
            // only once the nib has loaded.
            this.userNameTextBlock.StringValue = this.currentUserInfoProvider.CurrentUserInfo.UserName;
            this.deleteLocalFolderButton.Title = string.Format("Delete local folders which are being synced to {0}", CommonResources.ApplicationDisplayName);
            this.keepLocalFolderButton.Title = string.Format("Keep local folders which are being synced to {0}", CommonResources.ApplicationDisplayName);
            // Both explanation texts use the same grey, 167 of 255 per channel.
            this.deleteLocalFolderWording.AttributedStringValue = this.GetAttributedStringForColor(
                string.Format("All local files synced to {0} will be deleted from this computer, but they will still be available from your online {0} account.", CommonResources.ApplicationDisplayName),
                167, 167, 167);
            this.keepLocalFolderWording.AttributedStringValue = this.GetAttributedStringForColor(
                string.Format("Local files will remain on this computer, but will no longer be synced with your {0} user account.\r\nIf a different {0} account is configured under this session, {0} files will be synced to this new account.", CommonResources.ApplicationDisplayName),
                167, 167, 167);
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Converts channel values from the 0–255 range to the 0–1 floats that NSColor.FromSrgb
        /// takes, with alpha fixed at 1; for example, 167 becomes 167/255 ≈ 0.655.
        /// </summary>
        private NSAttributedString GetAttributedStringForColor(string value, int red, int green, int blue)
        {
            NSColor color = NSColor.FromSrgb((float)red / 255, (float)green / 255, (float)blue / 255, 1f);
            NSStringAttributes attributes = new NSStringAttributes { ForegroundColor = color };
            return new NSAttributedString(value, attributes);
        }

        partial void panelCloseButtonClicked(NSButton sender)
        {
            // Hides the panel, then ends the sheet session that unlinkButtonPressed began.
            this.unlinkSettingsPanel.OrderOut(sender);
            NSApplication.SharedApplication.EndSheet(this.unlinkSettingsPanel);
        }

        partial void panelUnlinkButtonClicked(NSObject sender)
        {
            // Reads keepLocalData at click time, so the controller gets whichever option was last
            // selected; ShowModalUnlinkWindow then runs a modal loop until that window closes.
            this.unlinkWindow = new UnlinkWindowController(this.unlinker, this.dialogManager, this.applicationShutdownManager, this.keepLocalData);
            this.unlinkWindow.ShowModalUnlinkWindow();
        }

        partial void toggleUnlinkMode(NSButton sender)
        {
            // Only the keep button's state is read, and any state other than On means local data
            // is removed.
            this.keepLocalData = this.keepLocalFolderButton.State == NSCellStateValue.On;
        }

        partial void unlinkButtonPressed(NSObject sender)
        {
            NSApplication.SharedApplication.BeginSheet(this.unlinkSettingsPanel, this.ParentWindow);
        }
    }
}
