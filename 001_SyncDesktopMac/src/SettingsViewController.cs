/*
 * Manages the settings window loaded from "SettingsView", which hosts five tabs: folder selection,
 * help, settings, account and bandwidth. AwakeFromNib obtains each tab's controller from the
 * view-controller locator, gives its view the frame of the matching nib placeholder, and attaches
 * it to its tab item. The update button saves the folder selection, settings and bandwidth tabs,
 * but only when the bandwidth tab reports valid input. It closes the window only when both the
 * settings and folder tabs allow it. The settings tab can hide the window's close button through
 * CanWindowCloseChange. ShowModalSettingsWindow runs the window modally until it closes, at which
 * point the close handler detaches both subscriptions and stops the modal loop.
 */
using System;
using System.Linq;

using AppKit;
using CoreGraphics;
using Foundation;

using NLog;

using Sync.Common.Contracts;
using Sync.Desktop.Common.UI;
using Sync.Desktop.Common.UI.Dialogs;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Mac
{
    [Register("SettingsViewController")]
    public class SettingsViewController : NSWindowController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set only by the two-argument constructor. AwakeFromNib and the update handler rely on
        /// them, so the window is expected to be created through that constructor.
        /// </summary>
        private readonly IDialogManager dialogManager;
        private readonly IViewControllerLocator viewControllerLocator;

        private FolderSelectionTabViewController folderSelelectionTabViewController;
        private HelpTabViewController helpTabViewController;
        private SettingsTabViewController settingsTabController;
        private AccountTabViewController accountTabViewController;
        private BandWidthTabViewController bandWidthTabViewController;
        /// <summary>
        /// Set only by ShowModalSettingsWindow. It tells the WillClose handler whether there is a
        /// modal session to stop.
        /// </summary>
        private bool isModal;

        [Outlet]
        private NSTabViewItem accountTabItem { get; set; }

        [Outlet]
        private NSView accountTabItemView { get; set; }

        [Outlet]
        private NSTabViewItem bandWidthTabItem { get; set; }

        [Outlet]
        private NSView bandWidthTabItemView { get; set; }

        [Outlet]
        private NSButton cancelButton { get; set; }

        [Outlet]
        private NSTabViewItem helpTabItem { get; set; }

        [Outlet]
        private NSView helpTabItemView { get; set; }

        [Outlet]
        private NSTabViewItem selectiveSyncTabItem { get; set; }

        [Outlet]
        private NSView selectiveSyncTabViewContainer { get; set; }

        [Outlet]
        private NSTabViewItem settingsTabItem { get; set; }

        [Outlet]
        private NSView settingsTabItemView { get; set; }

        [Outlet]
        private NSButton updateButton { get; set; }

        #region Actions

        [Action("cancelButtonClicked:")]
        private void cancelButtonClicked(NSButton sender)
        {
            this.CloseWindow();
        }

        [Action("updateItemsButtonClicked:")]
        private void updateItemsButtonClicked(NSButton sender)
        {
            try
            {
                // Bandwidth validity is checked before anything is saved. Invalid input saves no
                // tab, shows a warning, and leaves the window open.
                if (bandWidthTabViewController.CanSave)
                {
                    // The saves run in this order. If one throws, earlier saves are kept, later
                    // ones are skipped, and the catch below logs the error and shows an error
                    // dialog without closing. The account and help tabs are never saved here.
                    folderSelelectionTabViewController.SaveChanges();
                    settingsTabController.SaveChanges();
                    bandWidthTabViewController.SaveChanges();

                    // The changes are already saved at this point. If either tab reports it cannot
                    // close, the window simply stays open.
                    if (this.settingsTabController.CanClose && this.folderSelelectionTabViewController.CanClose)
                    {
                        Logger.Info("Settings updated successfully. Closing settings window.");
                        CloseWindow();
                    }
                }
                else
                {
                    Logger.Info("User tryied to save invalid bandwidth settings.");
                    dialogManager.ShowDialog("You have entered invalid bandwidth settings", DialogType.Warning, null, ButtonTypes.Okay, ButtonTypes.Okay, ButtonTypes.Okay);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to update settings.");
                dialogManager.ShowDialog("Failed to update settings.", DialogType.Error, null, ButtonTypes.Okay, ButtonTypes.Okay, ButtonTypes.Okay);
            }
        }

        #endregion

        private void ReleaseDesignerOutlets()
        {
            if (accountTabItem != null)
            {
                accountTabItem.Dispose();
                accountTabItem = null;
            }
            if (accountTabItemView != null)
            {
                accountTabItemView.Dispose();
                accountTabItemView = null;
            }
            if (cancelButton != null)
            {
                cancelButton.Dispose();
                cancelButton = null;
            }
            if (helpTabItem != null)
            {
                helpTabItem.Dispose();
                helpTabItem = null;
            }
            if (helpTabItemView != null)
            {
                helpTabItemView.Dispose();
                helpTabItemView = null;
            }
            if (selectiveSyncTabItem != null)
            {
                selectiveSyncTabItem.Dispose();
                selectiveSyncTabItem = null;
            }
            if (selectiveSyncTabViewContainer != null)
            {
                selectiveSyncTabViewContainer.Dispose();
                selectiveSyncTabViewContainer = null;
            }
            if (settingsTabItem != null)
            {
                settingsTabItem.Dispose();
                settingsTabItem = null;
            }
            if (settingsTabItemView != null)
            {
                settingsTabItemView.Dispose();
                settingsTabItemView = null;
            }
            if (updateButton != null)
            {
                updateButton.Dispose();
                updateButton = null;
            }
            if (bandWidthTabItemView != null)
            {
                bandWidthTabItemView.Dispose();
                bandWidthTabItemView = null;
            }
            if (bandWidthTabItem != null)
            {
                bandWidthTabItem.Dispose();
                bandWidthTabItem = null;
            }
        }

        #region Constructors

        // Called when created from unmanaged code
        public SettingsViewController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SettingsViewController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public SettingsViewController(IDialogManager dialogManager, IViewControllerLocator viewControllerLocator)
            : base("SettingsView")
        {
            Guard.NotNull(dialogManager, "dialogManager");
            Guard.NotNull(viewControllerLocator, "viewControllerLocator");
            this.dialogManager = dialogManager;
            this.viewControllerLocator = viewControllerLocator;
            Initialize();
        }

        #endregion

        //strongly typed window accessor
        public new SettingsView Window
        {
            get
            {
                return (SettingsView)base.Window;
            }
        }

        /// <summary>
        /// Called when view is loaded from nib.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // The title is the application display name followed by " Settings".
            this.Window.Title = string.Format("{0} Settings", CommonResources.ApplicationDisplayName);

            // Each tab controller's view takes the frame of its placeholder view from the nib so
            // it fills the same area. Assigning ViewController on the tab item makes that tab show
            // the controller's view.
            this.folderSelelectionTabViewController = viewControllerLocator.GetViewController<FolderSelectionTabViewController>();
            this.folderSelelectionTabViewController.SetParentWindow(this.Window);
            this.folderSelelectionTabViewController.SetViewFrame(selectiveSyncTabViewContainer.Frame);
            this.selectiveSyncTabItem.ViewController = folderSelelectionTabViewController;

            this.helpTabViewController = viewControllerLocator.GetViewController<HelpTabViewController>();
            this.helpTabViewController.SetViewFrame(this.helpTabItemView.Frame);
            this.helpTabItem.ViewController = helpTabViewController;

            this.settingsTabController = viewControllerLocator.GetViewController<SettingsTabViewController>();
            this.settingsTabController.SetParentWindow(this.Window);
            this.settingsTabController.SetViewFrame(this.settingsTabItemView.Frame);
            // Only the settings tab controls the close button. This subscription is removed in
            // OnWindowBeforeClose.
            this.settingsTabController.CanWindowCloseChange += this.CanWindowCloseChanged;
            this.settingsTabItem.ViewController = settingsTabController;

            this.accountTabViewController = viewControllerLocator.GetViewController<AccountTabViewController>();
            this.accountTabViewController.SetParentWindow(this.Window);
            this.accountTabViewController.SetViewFrame(this.accountTabItemView.Frame);
            this.accountTabItem.ViewController = accountTabViewController;

            this.bandWidthTabViewController = viewControllerLocator.GetViewController<BandWidthTabViewController>();
            // The bandwidth tab sets its view frame directly instead of calling SetViewFrame, and
            // it is given no parent window.
            this.bandWidthTabViewController.View.Frame = this.bandWidthTabItemView.Frame;
            this.bandWidthTabItem.ViewController = bandWidthTabViewController;
        }

        #region public methods

        public void CloseWindow() 
        {
            // Closing raises WillClose, which reaches OnWindowBeforeClose when it is attached.
            if (this.Window.IsVisible)
            {
                this.Window.Close();
            }
        }

        public void ShowModalSettingsWindow()
        {
            this.isModal = true;
            // The handler is attached for each modal show and removes itself when the window
            // closes.
            this.Window.WillClose += this.OnWindowBeforeClose;
            this.Window.ReleasedWhenClosed = true;
            // Blocks here until OnWindowBeforeClose calls StopModal.
            NSApplication.SharedApplication.RunModalForWindow(this.Window);
        }

        private static void SetTabItemViewFrame(NSViewController viewController, CGRect frame)
        {
            viewController.View.Frame = frame;
        }

        #endregion

        #region private methods

        private void OnWindowBeforeClose(object sender, EventArgs e)
        {
            // Both subscriptions are removed so the closed window no longer receives close-ability
            // changes or a second WillClose call.
            this.settingsTabController.CanWindowCloseChange -= this.CanWindowCloseChanged;
            this.Window.WillClose -= this.OnWindowBeforeClose;

            if (this.isModal)
            {
                // Ends the RunModalForWindow loop started in ShowModalSettingsWindow.
                NSApplication.SharedApplication.StopModal();
            }
        }

        private void CanWindowCloseChanged(object sender, CanWindowCloseChangeEventArgs e)
        {
            // Runs before the next line because that line changes an AppKit view, which belongs on
            // the UI thread.
            UIThreadHelper.EnsureRunningOnUIThread();
            // The close button is hidden whenever the settings tab reports it cannot close, and
            // shown again once it can.
            this.Window.StandardWindowButton(NSWindowButton.CloseButton).Hidden = !e.CanClose;        
        }

        private void Initialize()
        {
        }

        #endregion
    }

 
}
