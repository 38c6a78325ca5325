/*
 * Runs the unlink in its own window and then offers restart or shutdown. Loading the UnlinkWindow
 * nib triggers AwakeFromNib, which sets the titles, hides both buttons and starts Unlink at once.
 * The work runs on another thread and keeps or removes local data according to the flag given at
 * construction. Its continuation on the UI context then swaps the spinner for the buttons, or on
 * failure closes the window and shows an error dialog. ShowModalUnlinkWindow runs the window
 * modally, and OnWindowBeforeClose stops that modal loop when the window closes.
 */
namespace Sync.Desktop.Mac
{
    using System;
    using System.Threading.Tasks;

    using AppKit;

    using Sync.Common.Contracts;
    using Sync.Common.Utils.Extensions;

    using Core.Application;

    using Desktop.Common.UI;
    using Desktop.Common.UI.Dialogs;
    using Desktop.Resources;

    using Foundation;

    /// <summary>
    /// UnlinkWindowController class
    /// </summary>
    [Register("UnlinkWindowController")]
    public partial class UnlinkWindowController : NSWindowController
    {
        private readonly IUnlinkerWithLocalDataRemoval unlinker;
        private readonly IDialogManager dialogManager;
        private readonly IApplicationShutdownManager applicationShutdownManager;
        /// <summary>
        /// Fixed at construction; it chooses between UnlinkAndKeepLocalData and
        /// UnlinkAndRemoveLocalData.
        /// </summary>
        private readonly bool keepLocalData;

        /// <summary>
        /// Set only by ShowModalUnlinkWindow, so OnWindowBeforeClose calls StopModal only when a
        /// modal loop was started.
        /// </summary>
        private bool isModal;

        #region Constructors

        // Called when created from unmanaged code
        public UnlinkWindowController(IntPtr handle)
            : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public UnlinkWindowController(NSCoder coder)
            : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public UnlinkWindowController(
            IUnlinkerWithLocalDataRemoval unlinker,
            IDialogManager dialogManager,
            IApplicationShutdownManager applicationShutdownManager,
            bool keepLocalData)
            : base("UnlinkWindow")
        {
            Guard.NotNull(unlinker, "unlinker");
            Guard.NotNull(dialogManager, "dialogManager");
            Guard.NotNull(applicationShutdownManager, "applicationShutdownManager");

            this.unlinker = unlinker;
            this.dialogManager = dialogManager;
            this.applicationShutdownManager = applicationShutdownManager;
            this.keepLocalData = keepLocalData;
        }

        #endregion

        //strongly typed window accessor
        public new UnlinkWindow Window
        {
            // The cast throws if the nib's window is not an UnlinkWindow.
            get { return (UnlinkWindow)base.Window; }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            this.Window.Title = string.Format("Unlinking {0}", CommonResources.ApplicationDisplayName);
            this.restartButton.Title = string.Format("Restart {0}", CommonResources.ApplicationDisplayName);
            this.restartButton.Hidden = true;
            this.shutdownButton.Hidden = true;

            // Unlinking starts as soon as the nib loads, and the buttons stay hidden until
            // SetUnlinkProcessState(false) runs.
            this.Unlink();
        }

        public void ShowModalUnlinkWindow()
        {
            this.isModal = true;
            this.Window.WillClose += this.OnWindowBeforeClose;
            // RunModalForWindow blocks until StopModal is called, and here the WillClose handler
            // is what calls it when the window closes.
            this.Window.ReleasedWhenClosed = true;

            NSApplication.SharedApplication.RunModalForWindow(this.Window);
        }

        private void OnWindowBeforeClose(object sender, EventArgs e)
        {
            if (this.isModal)
            {
                // Unsubscribes before stopping, so the handler runs once per modal session.
                this.Window.WillClose -= this.OnWindowBeforeClose;
                NSApplication.SharedApplication.StopModal();
            }
        }

        private void Unlink()
        {
            this.SetUnlinkProcessState(true);

            Task.Factory.StartOnAnotherThread(() =>
            {
                if (this.keepLocalData)
                {
                    this.unlinker.UnlinkAndKeepLocalData();
                }
                else
                {
                    this.unlinker.UnlinkAndRemoveLocalData();
                }
            })
            .ContinueWith(
            task =>
            {
                // Runs on the UI context, so the outlets can be touched; the spinner is hidden and
                // the buttons are shown whatever the outcome.
                this.SetUnlinkProcessState(false);

                // On failure, the window is closed first, which ends a modal loop through
                // OnWindowBeforeClose, and then the error dialog is shown.
                if (task.IsFaulted || task.IsCanceled)
                {
                    this.Window.Close();
                    this.dialogManager.ShowDialog("Cannot unlink from this computer", DialogType.Question, null, ButtonTypes.Ok, ButtonTypes.Ok, ButtonTypes.Ok);
                }
                else
                {
                    this.SetUnlinkCompletedMessage();
                }
            },
            TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void SetUnlinkProcessState(bool isInProgress)
        {
            if (isInProgress)
            {
                this.unlinkProgress.StartAnimation(this);
            }
            else
            {
                this.unlinkProgress.StopAnimation(this);
            }

            // The spinner and the two buttons are never visible together: the spinner shows only
            // while the unlink is in progress, and the buttons only after it ends.
            this.unlinkProgress.Hidden = !isInProgress;
            this.restartButton.Hidden = isInProgress;
            this.shutdownButton.Hidden = isInProgress;
        }

        private void SetUnlinkCompletedMessage()
        {
            this.message.StringValue = "Unlink completed";
        }

        partial void restart(NSObject sender)
        {
            this.applicationShutdownManager.Restart(null);
        }

        partial void shutdown(NSObject sender)
        {
            this.applicationShutdownManager.Shutdown();
        }
    }
}
