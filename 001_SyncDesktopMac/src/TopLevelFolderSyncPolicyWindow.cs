/*
 * Shows the admin-required backup policy window, which lists the syncable top-level folders from
 * the effective policy with one row per folder. Each row's view comes from a
 * TopLevelFolderViewController that is created the first time the table asks for that row and then
 * cached by row index. Applying gathers a FolderPolicyRule from every cached row controller, saves
 * them as one rule set on another thread, shows a dialog for each kind of failure, and closes the
 * window whether or not the save worked. While the window is open, the controller listens to the
 * policy manager: the window closes when review is no longer needed and the list is rebuilt when
 * review is needed again. Both handlers hop onto the UI thread. In modal use, a WillClose handler
 * unsubscribes these events and ends the modal loop.
 */
using System;

using Foundation;
using AppKit;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Common.UI;
using Sync.Desktop.Common.UI.Dialogs;
using Sync.Common.Entities.Policies;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;
using System.Threading.Tasks;
using Sync.Common.Utils.Extensions;
using Sync.Common.Entities.Policies.Rules;
using Sync.Desktop.Core.Policies;
using Sync.Common.Utils;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Mac
{
	/// <summary>
	/// Has no behaviour of its own; the window's logic lives in
	/// TopLevelFolderSyncPolicyWindowController.
	/// </summary>
	[Register ("TopLevelFolderSyncPolicyWindow")]
    public class TopLevelFolderSyncPolicyWindow : NSWindow
    {
        #region Constructors

        public TopLevelFolderSyncPolicyWindow (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        [Export("initWithCoder:")]
        public TopLevelFolderSyncPolicyWindow (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }
        #endregion
        void ReleaseDesignerOutlets ()
        {
        }
    }

	/// <summary>
	/// Takes a fixed snapshot of the syncable folders from the effective policy when it is built,
	/// so picking up changes needs a new instance, which PrepareTopLevelFolderList creates.
	/// </summary>
	public class TopLevelFoldersListDataSource : NSTableViewDataSource 
	{
		private readonly NSTopLevelFolderWrapper[] items;

		public TopLevelFoldersListDataSource(ITopLevelFoldersWrappersProvider topLevelFoldersWrappersProvider) 
		{
			Guard.NotNull(topLevelFoldersWrappersProvider, "topLevelFoldersWrappersProvider");

			items = topLevelFoldersWrappersProvider
				 .GetSyncableTopLevelFolderWrappers(PolicyType.Effective)
				 .Select(item => new NSTopLevelFolderWrapper(item))
				 .ToArray();
		}

		public override nint GetRowCount (NSTableView tableView)
		{
			return items.Length;
		}

		public override NSObject GetObjectValue (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// The row is used directly as an array index; the table asks only for rows below
			// GetRowCount.
			return items[row];
		}
	}

	/// <summary>
	/// Wraps a managed folder wrapper in an NSObject, because GetObjectValue has to return an
	/// NSObject.
	/// </summary>
	public class NSTopLevelFolderWrapper : NSObject
	{
		public NSTopLevelFolderWrapper(TopLevelFolderWrapper topLevelFolderWrapper)
		{
			Guard.NotNull(topLevelFolderWrapper, "topLevelFolderWrapper");

			TopLevelFolderWrapper = topLevelFolderWrapper;
		}

		public TopLevelFolderWrapper TopLevelFolderWrapper
		{
			get;
			private set;
		}
	}

	[Register ("TopLevelFolderSyncPolicyWindowController")]
	public class TopLevelFolderSyncPolicyWindowController : NSWindowController
	{
		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

		private readonly ITopLevelFoldersWrappersProvider topLevelFoldersWrappersProvider;
		private readonly IPolicyManager policyManager;
		private readonly IDialogManager dialogManager;
		private TopLevelFoldersListDataSource topLevelFoldersListDataSource;
		/// <summary>
		/// Set only by ShowModalSyncPolicyApprovalWindow, and it decides whether closing the window
		/// must also stop the modal loop.
		/// </summary>
		private bool isModal;
		private TopLevelFoldersTableViewDelegate topLevelFoldersTableViewDelegate;

		#region Constructors

		public TopLevelFolderSyncPolicyWindowController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export("initWithCoder:")]
		public TopLevelFolderSyncPolicyWindowController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public TopLevelFolderSyncPolicyWindowController(ITopLevelFoldersWrappersProvider topLevelFoldersWrappersProvider, IPolicyManager policyManager, IDialogManager dialogManager) : base("TopLevelFolderSyncPolicyWindow") 
		{
			Guard.NotNull(topLevelFoldersWrappersProvider, "topLevelFoldersWrappersProvider");
			Guard.NotNull(dialogManager, "dialogManager");
			Guard.NotNull(policyManager, "policyManager");

			this.dialogManager = dialogManager;
			this.topLevelFoldersWrappersProvider = topLevelFoldersWrappersProvider;
			this.policyManager = policyManager;

			Initialize ();
		}

		#endregion

		/// <summary>
		/// Hides the base Window with a cast, so the nib's window must be a
		/// TopLevelFolderSyncPolicyWindow.
		/// </summary>
		public new TopLevelFolderSyncPolicyWindow Window 
		{
			get { return (TopLevelFolderSyncPolicyWindow)base.Window; }
		}

		#region Outlets

		[Outlet]
        NSTextField homePCWarning { get; set; }

        [Outlet]
        NSTextField policyAcceptanceMessage { get; set; }

		[Outlet]
		NSTableView topLevelFolders { get; set; }

		#endregion

		#region Actions

		[Action("applyPolicy:")]
		void applyPolicy (NSButton sender)
		{
			// The finally block closes the window even when SaveChanges throws before its own try
			// block, for example when a row's GetPolicyRule throws InvalidOperationException or
			// the thread check fails.
			try {
				topLevelFoldersTableViewDelegate.SaveChanges();
			}
			finally {
				CloseWindow();
			}
		}

		#endregion

		void ReleaseDesignerOutlets ()
		{
			if (policyAcceptanceMessage != null) {
				policyAcceptanceMessage.Dispose ();
				policyAcceptanceMessage = null;
			}

			if (homePCWarning != null) {
				homePCWarning.Dispose ();
				homePCWarning = null;
			}

			if (topLevelFolders != null) {
				topLevelFolders.Dispose ();
				topLevelFolders = null;
			}
		}

        public override void AwakeFromNib() {
            base.AwakeFromNib();

            Window.Title = string.Format("{0} Backup Policy", CommonResources.ApplicationDisplayName);
            policyAcceptanceMessage.StringValue = string.Format(
                "Your Administrator requires you to comply with the company backup policy on this device. The content in the folders selected below will be synced to {0} as soon as you close this dialog box.", CommonResources.ApplicationDisplayName);
            homePCWarning.StringValue = string.Format(
                "CAUTION: If this is a Personal desktop, and folders other than {0} folder are selected, leave this dialog box open and contact your Administrator to have this device re-categorized. Once you close this dialog box, any personal content you have stored in the folders selected below will be synced using your company's {1} service.", CommonResources.SyncFolderName, CommonResources.ApplicationDisplayName);
			// The list is built before the policy events are subscribed, so a reload triggered by
			// an event always finds the table ready.
			PrepareTopLevelFolderList ();

			// If review is already unnecessary when the window loads, the close is queued on the
			// UI thread, so it runs after AwakeFromNib returns rather than partway through
			// loading.
			if (!policyManager.NeedPolicyReview) {
				UIThreadHelper.ExecuteAsyncOnUIThread(() => ProcessPolicyReviewNoLongerNeeded());
			}

			// Both subscriptions are removed in OnWindowBeforeClosed, which is attached only by
			// ShowModalSyncPolicyApprovalWindow.
			policyManager.PolicyReviewNoLongerNeeded += OnPolicyReviewNoLongerNeeded;
			policyManager.PolicyReviewNeeded += OnPolicyReviewNeeded;
		}

		public void ShowModalSyncPolicyApprovalWindow() 
		{
			isModal = true;
			// Keeps the native window alive after Close, because this controller keeps referring
			// to Window afterwards.
			Window.ReleasedWhenClosed = false;
			Window.WillClose += OnWindowBeforeClosed;
			// Blocks the caller until StopModal runs in OnWindowBeforeClosed.
			NSApplication.SharedApplication.RunModalForWindow(Window);
		}

		void OnWindowBeforeClosed(object sender, EventArgs e) 
		{			
			UnSubscribePolicyEvents();

			// The handler detaches itself, so it runs once per modal showing.
			Window.WillClose -= OnWindowBeforeClosed;
			Window.OrderOut (NSApplication.SharedApplication);
			if (isModal) {
				Logger.Info("Stopping policy window modal");
				// Ends RunModalForWindow, which returns control to the caller of
				// ShowModalSyncPolicyApprovalWindow.
				NSApplication.SharedApplication.StopModal ();
			}
		}

		private void PrepareTopLevelFolderList()
		{
			// A new delegate brings a new, empty cache of row controllers, so checkbox changes not
			// yet applied are lost when the list reloads after a policy update.
			topLevelFoldersListDataSource = new TopLevelFoldersListDataSource (topLevelFoldersWrappersProvider);
			topLevelFoldersTableViewDelegate = new TopLevelFoldersTableViewDelegate(policyManager, dialogManager);
			topLevelFolders.DataSource = topLevelFoldersListDataSource;
			topLevelFolders.Delegate = topLevelFoldersTableViewDelegate;
			topLevelFolders.ReloadData();
		}

		private void UnSubscribePolicyEvents()
		{
			policyManager.PolicyReviewNoLongerNeeded -= OnPolicyReviewNoLongerNeeded;
			policyManager.PolicyReviewNeeded -= OnPolicyReviewNeeded;
		}

		private void CloseWindow()
		{
			UIThreadHelper.EnsureRunningOnUIThread();

			// Skips the close when the window is already hidden; for example, after applyPolicy
			// has closed it, a later no-longer-needed event does nothing.
			if (Window.IsVisible) {
				Window.Close();
			}
		}

		void OnPolicyReviewNoLongerNeeded(object sender, EventArgs e)
		{
			// The policy manager may raise this event off the UI thread, so the work is queued
			// onto the UI thread.
			UIThreadHelper.ExecuteAsyncOnUIThread(() => ProcessPolicyReviewNoLongerNeeded());
		}

		void ProcessPolicyReviewNoLongerNeeded()
		{
			UIThreadHelper.EnsureRunningOnUIThread();

			Logger.Info ("Policy review is no longer needed. Closing policy approval window.");
			 
			CloseWindow ();
		}

		void OnPolicyReviewNeeded(object sender, EventArgs e)
		{
			UIThreadHelper.ExecuteAsyncOnUIThread(() => ProcessPolicyReviewNeeded());
		}

		void ProcessPolicyReviewNeeded()
		{
			UIThreadHelper.EnsureRunningOnUIThread();

			Logger.Info ("Policy updated event recieved. Reloading policy");

			PrepareTopLevelFolderList();
		}

		// Shared initialization code
		void Initialize ()
		{
		}
    }

	[Register("TopLevelFoldersTableViewDelegate")]
	public class TopLevelFoldersTableViewDelegate : NSTableViewDelegate 
	{
		private readonly IPolicyManager policyManager;
		private readonly IDialogManager dialogManager;
		/// <summary>
		/// Caches one controller per row so each row view keeps its checkbox state across table
		/// redraws; SaveChanges also reads its rules from this cache.
		/// </summary>
		private readonly Dictionary<nint, TopLevelFolderViewController> controllersByRow = new Dictionary<nint, TopLevelFolderViewController>();
		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

		public TopLevelFoldersTableViewDelegate(IPolicyManager policyManager, IDialogManager dialogManager) 
		{
			Guard.NotNull(policyManager, "policyManager");
			Guard.NotNull(dialogManager, "dialogManager");

			this.dialogManager = dialogManager;
			this.policyManager = policyManager;
		}

		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			TopLevelFolderViewController controller;
			if (controllersByRow.TryGetValue(row, out controller)) {
				return controller.View;
			}
			// If the data source returns anything other than a wrapper, item is null and the next
			// line throws NullReferenceException.
			var item = tableView.DataSource.GetObjectValue (tableView, tableColumn, row) as NSTopLevelFolderWrapper;
			controller = new TopLevelFolderViewController (policyManager, item.TopLevelFolderWrapper);
			controllersByRow[row] = controller;
			return controller.View;
		}

		public override nfloat GetRowHeight (NSTableView tableView, nint row)
		{
			// Every row has a fixed height of 30 points.
			return 30;
		}

		/// <summary>
		/// Together with the two overrides below, this blocks row selection, so rows act only as
		/// holders for each folder's controls.
		/// </summary>
		public override bool ShouldSelectRow (NSTableView tableView, nint row)
		{
			return false;
		}

		public override bool SelectionShouldChange (NSTableView tableView)
		{
			return false;
		}

		public override NSIndexSet GetSelectionIndexes (NSTableView tableView, NSIndexSet proposedSelectionIndexes)
		{
			return null;
		}

		public void SaveChanges() {
			UIThreadHelper.EnsureRunningOnUIThread ();

			// Only rows whose views the table has already requested are in the cache, so only
			// those rows contribute rules. This line is outside the try block, so a throwing
			// GetPolicyRule goes to the caller.
			var newFolderPolicy = new FolderPolicyRuleSet(controllersByRow.Values.Select(c => c.GetPolicyRule()));

			try
			{
				// The save and apply run on another thread, and this method waits for them with
				// Await.
				Task.Factory.StartOnAnotherThread(() => 
					{
						policyManager.SaveAndApplyFolderPolicy(newFolderPolicy, true);
					}).Await();				
			}
			catch (CouldNotCreateMappingException ccm)
			{
				Logger.Error(ccm, "Error while creating mapping");

				// A folder whose absolute path can't be resolved gets a warning that names it; any
				// other mapping failure shows the exception's display message.
				if (ccm.Reason == CouldNotCreateMappingReason.CouldNotResolveAbsolutePath)
				{
					dialogManager.ShowDialog(string.Format("Your IT Administrator requires you to backup {0}, but {0} folder redirected to a network drive, and as such, cannot be synced. ", GetTopLevelFolderNameToDisplay(ccm)), DialogType.WarningDialog, buttonTypes: ButtonTypes.OK, defaultButton: ButtonTypes.OK);
				}
				else
				{
					dialogManager.ShowDialog("Failed to create mapping: " + ccm.GetDisplayMessage(), DialogType.ErrorDialog, buttonTypes: ButtonTypes.OK, defaultButton: ButtonTypes.OK);
				}
			}
			catch (CouldNotRemoveMappingException cr)
			{
				Logger.Error(cr, "Error while removing mapping");
				dialogManager.ShowDialog("Failed to remove mapping: "+ cr.Reason, DialogType.ErrorDialog, buttonTypes: ButtonTypes.OK, defaultButton: ButtonTypes.OK);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Failed to apply new folder policy");
				dialogManager.ShowDialog("Error occured while saving changes", DialogType.ErrorDialog, buttonTypes: ButtonTypes.OK, defaultButton: ButtonTypes.OK);
			}
		}

		private static string GetTopLevelFolderNameToDisplay(CouldNotCreateMappingException ccm)
		{
			// The folder is named from the last part of its local path when one is available, and
			// otherwise from the last part of its server path.
			if (!string.IsNullOrEmpty (ccm.LocalPath)) {
				return LocalPath.Create (ccm.LocalPath).Last ();
			}

			return new ServerPath(ccm.ServerPath).Last();
		}
	}
}
