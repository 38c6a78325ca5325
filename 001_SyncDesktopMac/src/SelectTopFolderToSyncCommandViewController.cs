/*
 * Drives the settings for one top-level folder: it shows the folder's path, a checkbox that
 * decides whether the folder is synced locally, and a sheet holding a folder tree for picking
 * subfolders. The constructor reads the folder rule set from the policy chosen by the caller, and
 * AwakeFromNib uses that rule set only to set the checkbox's starting state. Subfolder choices
 * build up in one TreeFolderContext that is shared with every tree model built for the sheet.
 * Apply keeps those choices and cancel clears them. After the view closes, the caller reads the
 * outcome through GetSelectiveSyncChanges and GetPolicyRule, and both of them depend on the
 * checkbox state.
 */
using System;
using Foundation;
using AppKit;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Common.UI.FolderTreeContext;
using Sync.Desktop.Common.UI.FolderTreeWalker;
using Sync.Common.Entities.Policies;
using Sync.Common.Entities.Policies.Rules;
using System.IO;
using Sync.Desktop.Core.Items;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Policies;
using Sync.Common.Utils;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Mac
{
	[Register ("SelectTopFolderToSyncCommandViewController")]
	public class SelectTopFolderToSyncCommandViewController : NSViewController
	{
		/// <summary>
		/// Casts the base view, so the view loaded from the nib must be a
		/// SelectTopFolderToSyncCommandView, otherwise every access throws InvalidCastException.
		/// </summary>
		public SelectTopFolderToSyncCommandView View 
		{
			get { return (SelectTopFolderToSyncCommandView)base.View; }
		}

		public string TopFolderName 
		{
			get { return topLevelFolderWrapper.FolderName; }
		}

		private readonly TopLevelFolderWrapper topLevelFolderWrapper;
		private readonly IPolicyManager policyManager;
		private readonly ITreeFolderContext context;
		private readonly IItemManager itemManager;
		private readonly NSWindow parent;
		/// <summary>
		/// Read once at construction and used only to decide the checkbox's starting state, so
		/// later policy changes don't move the checkbox.
		/// </summary>
		private readonly FolderPolicyRuleSet initialFolderRuleSet;
		/// <summary>
		/// Replaced each time the sheet opens, so no tree state carries over between openings apart
		/// from the shared context.
		/// </summary>
		private FolderListDataSource folderListDataSource;

		#region Outlets

		[Outlet]
		NSButton IsMappedLocally { get; set; }

		[Outlet]
		NSButton SubFolderSettingsCommand { get; set; }

		[Outlet]
		NSTextField RootFolderPath { get; set; }

		[Outlet]
		NSWindow selectiveSyncPanel { get; set; }
		[Outlet]
		NSOutlineView selectiveSyncSettingsTreeView { get; set; }

		[Outlet]
		NSTextField selectiveSyncUncheckLabel { get; set; }
		#endregion

		#region Actions

		[Action("applyTopLevelFolderSelectiveSyncSettings:")]
		void applyTopLevelFolderSelectiveSyncSettings (NSButton sender)
		{
			// The context is left untouched here, so the tree choices stay available to
			// GetSelectiveSyncChanges.
			CloseSelectiveSyncSettings (sender);
		}

		[Action("cancelTopLevelFolderSelectiveSyncSettings:")]
		void cancelTopLevelFolderSelectiveSyncSettings (NSButton sender)
		{
			// The tree choices are cleared before the sheet closes, so cancelling throws away what
			// was picked in the sheet.
			context.ClearContext ();
			CloseSelectiveSyncSettings (sender);
		}

		[Action("isMappedLocallyChanged:")]
		void isMappedLocallyChanged(NSButton sender) {
			// Subfolder settings only mean something for a folder that is mapped locally, so the
			// button follows the checkbox.
			SubFolderSettingsCommand.Enabled = IsMappedLocally.State == NSCellStateValue.On;
		}

		[Action("selectSubfolders:")]
		void selectSubfolders(NSButton sender) {
			// The tree is rebuilt before the sheet is shown, so it reflects the mapped items as
			// they are now.
			ReloadSelectiveSyncData ();
			NSApplication.SharedApplication.BeginSheet (selectiveSyncPanel, parent);
		}
		#endregion


		void ReleaseDesignerOutlets ()
		{

			if (IsMappedLocally != null) {
				IsMappedLocally.Dispose ();
				IsMappedLocally = null;
			}

			if (RootFolderPath != null) {
				RootFolderPath.Dispose ();
				RootFolderPath = null;
			}

			if (selectiveSyncPanel != null) {
				selectiveSyncPanel.Dispose ();
				selectiveSyncPanel = null;
			}

			if (selectiveSyncSettingsTreeView != null) {
				selectiveSyncSettingsTreeView.Dispose ();
				selectiveSyncSettingsTreeView = null;
			}

			if (selectiveSyncUncheckLabel != null) {
				selectiveSyncUncheckLabel.Dispose ();
				selectiveSyncUncheckLabel = null;
			}

			if (SubFolderSettingsCommand != null) {
				SubFolderSettingsCommand.Dispose ();
				SubFolderSettingsCommand = null;
			}
		}

		#region Constructors

		public SelectTopFolderToSyncCommandViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created from unmanaged code
		[Export ("initWithCoder:")]
		public SelectTopFolderToSyncCommandViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Call to load from the XIB/NIB file
		public SelectTopFolderToSyncCommandViewController () : base ("SelectTopFolderToSyncCommandView", NSBundle.MainBundle)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}

		/// <summary>
		/// Chains to this() first, so the nib name is set before the fields are assigned;
		/// initialPolicyType picks which policy supplies the starting rule set.
		/// </summary>
		public SelectTopFolderToSyncCommandViewController(TopLevelFolderWrapper topLevelFolderWrapper, IPolicyManager policyManager, IItemManager itemManager, NSWindow parent, PolicyType initialPolicyType) : this()
		{
			Guard.NotNull(topLevelFolderWrapper, "topLevelFolderWrapper");
			Guard.NotNull(policyManager, "policyManager");
			Guard.NotNull(itemManager, "itemManager");
			Guard.NotNull(parent, "parent");

			this.parent = parent;
			this.topLevelFolderWrapper = topLevelFolderWrapper;
			this.policyManager = policyManager;
			this.itemManager = itemManager;
			var initialPolicy = policyManager.GetPolicy(initialPolicyType);
			initialFolderRuleSet = initialPolicy.GetFolderRuleSetCopy();
			context = new TreeFolderContext();
		}

		#endregion

		public override void AwakeFromNib() {
			base.AwakeFromNib();

			// The Desktop folder counts as synced whatever the rule set says.
			var isFolderSynced = topLevelFolderWrapper.TopLevelFolderName == TopLevelFoldersName.Desktop
				               || initialFolderRuleSet.IsFolderSynced (topLevelFolderWrapper.TopLevelFolderName.GetStringValue());
			this.RootFolderPath.StringValue = topLevelFolderWrapper.FolderName;
			// The checkbox can be edited only for folders other than Desktop, and only when the
			// admin does not enforce folder rules; Desktop therefore stays checked and locked.
			IsMappedLocally.Enabled = topLevelFolderWrapper.TopLevelFolderName != TopLevelFoldersName.Desktop
				                            && !policyManager.IsRuleTypeEnforcedByAdmin(PolicyRuleType.FoldersPolicyRule);
			IsMappedLocally.State = isFolderSynced ? NSCellStateValue.On : NSCellStateValue.Off;
			SubFolderSettingsCommand.Enabled = isFolderSynced;				
			this.selectiveSyncUncheckLabel.StringValue = string.Format("Unchecked folder contents will be removed from your computer, but you can still access these files via {0} Web and Mobile apps.", CommonResources.ApplicationDisplayName);
		}

		public Dictionary<ServerItemKey, SelectiveSyncState> GetSelectiveSyncChanges() {
			// Returns null when the outlet is gone or the checkbox is off, which means there are
			// no selective-sync changes to apply.
			if (IsMappedLocally != null && IsMappedLocally.State == NSCellStateValue.On) {
				// Each effective change becomes a folder key built from its server path and
				// file-space path, mapped to Disabled if sync was explicitly turned off and to
				// Enabled otherwise; two changes with the same key would make ToDictionary throw
				// ArgumentException.
				return context.GetEffectiveChanges().ToDictionary<IFolderTreeContextItem, ServerItemKey, SelectiveSyncState>(x => new ServerItemKey(x.ServerPath, x.ServerFileSpacePath, FileSystemEntryType.Folder),
						x => x.IsSyncExplicitlyDisabled ? SelectiveSyncState.Disabled : SelectiveSyncState.Enabled);
			}
			return null;
		}

		public FolderPolicyRule GetPolicyRule()
		{
			// Rules can only be produced for top-level folders, so a server path with no top-level
			// name is rejected.
			if (topLevelFolderWrapper.Folder.PathMapping.ServerPath.TopLevelFolderName.HasValue == false) {
				throw new InvalidOperationException("Invalid folder server path. Policy can be changed only for top level folders");
			}

			var initialSyncStatus = topLevelFolderWrapper.IsFolderSyncedByPolicy;
			// When the outlet has been released, this falls back to the folder's sync state under
			// the current policy instead of the checkbox.
			return new FolderPolicyRule(topLevelFolderWrapper.Folder.PathMapping.ServerPath.TopLevelFolderName.Value.GetStringValue(), IsMappedLocally == null ? initialSyncStatus : IsMappedLocally.State == NSCellStateValue.On);
		}

		void CloseSelectiveSyncSettings(NSObject sender) {
			selectiveSyncPanel.OrderOut (sender);
			NSApplication.SharedApplication.EndSheet (selectiveSyncPanel);
		}

		void ReloadSelectiveSyncData()
		{
			// Drops context folders whose server key no longer finds a mapped item, so stale
			// choices are not shown or returned.
			context.RemoveContextFolders (folder => itemManager.FindMappedItem (new ServerItemKey (folder.ServerPath, folder.ServerFileSpacePath, FileSystemEntryType.Folder)) == null);

			folderListDataSource = new FolderListDataSource ();
			folderListDataSource.SetRootNode(new TreeFolderViewModelContainer(TreeFolderViewModel.Create(new FolderTreeWalker (itemManager), context,
				topLevelFolderWrapper.Folder, topLevelFolderWrapper.FolderName)));
			// The delegate and the data source share one root node, so the checkbox state and the
			// tree rows stay consistent.
			selectiveSyncSettingsTreeView.Delegate = new SelectiveSyncOutlineViewDelegate(folderListDataSource.RootNode);
			selectiveSyncSettingsTreeView.DataSource = folderListDataSource;
		}
	}
}
