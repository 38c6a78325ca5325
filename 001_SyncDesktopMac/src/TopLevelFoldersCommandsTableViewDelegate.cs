/*
 * Drives a table of top-level folders whose rows are the views of
 * SelectTopFolderToSyncCommandViewController objects, one per syncable folder. The constructor
 * creates all of them once, from the wrapper provider and the initial policy type. GetViewForItem
 * maps each row's NSTopLevelFolderWrapper to its controller by folder name. SaveChanges, which
 * must start on the UI thread, collects a policy rule and selective-sync changes from every
 * controller. It saves the folder policy and then applies each non-null change set in a task on
 * another thread. Any failure becomes a log entry, a set HasSaveErrors flag and a dialog, and row
 * selection is refused.
 */
namespace Sync.Desktop.Mac
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using AppKit;
    using Foundation;

    using NLog;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Entities.Policies;
    using Sync.Common.Entities.Policies.Rules;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Common.UI;
    using Sync.Desktop.Common.UI.Dialogs;
    using Sync.Desktop.Core.Application.Entities;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Policies;

    [Register("TopLevelFoldersCommandsTableViewDelegate")]
    public class TopLevelFoldersCommandsTableViewDelegate : NSTableViewDelegate
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Keyed by folder name so a row can find its controller from the wrapper the data source
        /// returns.
        /// </summary>
        private readonly Dictionary<TopLevelFoldersName, SelectTopFolderToSyncCommandViewController> controllers =
            new Dictionary<TopLevelFoldersName, SelectTopFolderToSyncCommandViewController>();

        private readonly NSWindow parent;
        private readonly IItemManager itemManager;
        private readonly IPolicyManager policyManager;
        private readonly IDialogManager dialogManager;
        /// <summary>
        /// Picks which folders are syncable and is the policy type each controller starts from.
        /// </summary>
        private readonly PolicyType initialPolicyType;
        private readonly ITopLevelFoldersWrappersProvider topLevelFoldersWrapperProvider;
        /// <summary>
        /// Passed unchanged to SaveAndApplyFolderPolicy on every save.
        /// </summary>
        private readonly bool wasAdminPolicyReviewed;

        public TopLevelFoldersCommandsTableViewDelegate(
            NSWindow parent,
            IItemManager itemManager,
            IPolicyManager policyManager,
            ITopLevelFoldersWrappersProvider topLevelFoldersWrapperProvider,
            IDialogManager dialogManager,
            PolicyType initialPolicyType,
            bool wasAdminPolicyReviewed)
        {
            Guard.NotNull(parent, "parent");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(policyManager, "policyManager");
            Guard.NotNull(topLevelFoldersWrapperProvider, "topLevelFoldersWrapperProvider");
            Guard.NotNull(dialogManager, "dialogManager");

            this.policyManager = policyManager;
            this.topLevelFoldersWrapperProvider = topLevelFoldersWrapperProvider;

            this.parent = parent;
            this.itemManager = itemManager;
            this.dialogManager = dialogManager;
            this.initialPolicyType = initialPolicyType;
            this.wasAdminPolicyReviewed = wasAdminPolicyReviewed;

            // The set of folders is fixed here; a row whose name was not returned by this call has
            // no controller.
            var topLevelFolders = topLevelFoldersWrapperProvider.GetSyncableTopLevelFolderWrappers(initialPolicyType);

            foreach (var topLevelFolder in topLevelFolders)
            {
                var controller = new SelectTopFolderToSyncCommandViewController(
                    topLevelFolder,
                    policyManager,
                    itemManager,
                    parent,
                    initialPolicyType);

                // Dictionary.Add throws if the provider returns two folders with the same name.
                controllers.Add(topLevelFolder.TopLevelFolderName, controller);
            }
        }

        /// <summary>
        /// Only ever set to true in this class, so once a save fails the flag stays true for later
        /// saves.
        /// </summary>
        public bool HasSaveErrors { get; private set; }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // Rows must hold NSTopLevelFolderWrapper values; the as cast turns anything else into
            // null.
            var value = tableView.DataSource.GetObjectValue(tableView, tableColumn, row) as NSTopLevelFolderWrapper;

            var name = value.TopLevelFolderWrapper.TopLevelFolderName;
            if (!this.controllers.ContainsKey(name))
            {
                // A name with no controller is reported as unsupported instead of being given an
                // empty view.
                throw new Exception(string.Format("{0} top level folder name is unsupported", name));
            }

            var result = this.controllers[name].View;

            return result;
        }

        public override nfloat GetRowHeight(NSTableView tableView, nint row)
        {
            return 32;
        }

        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            return false;
        }

        public override bool SelectionShouldChange(NSTableView tableView)
        {
            return false;
        }

        public override NSIndexSet GetSelectionIndexes(NSTableView tableView, NSIndexSet proposedSelectionIndexes)
        {
            return null;
        }

        public void SaveChanges()
        {
            // Controllers are read and dialogs may be shown in this method, so it has to begin on
            // the UI thread.
            UIThreadHelper.EnsureRunningOnUIThread();

            try
            {
                var newFolderPolicy = new FolderPolicyRuleSet(
                    this.controllers.Values.Select(c => c.GetPolicyRule()));

                // ToList calls GetSelectiveSyncChanges on every controller now, on the calling
                // thread, before the task starts.
                var selectiveSyncChanges =
                    this.controllers.Values
                    .Select(c => c.GetSelectiveSyncChanges())
                    .ToList();

                Task.Factory
                    .StartOnAnotherThread(() =>
                    {
                        // The folder policy is saved before any selective-sync change is applied,
                        // and the changes then go in controller order inside the same task.
                        this.policyManager.SaveAndApplyFolderPolicy(newFolderPolicy, this.wasAdminPolicyReviewed);

                        foreach (var changes in selectiveSyncChanges)
                        {
                            // A controller may return null changes, and those are skipped.
                            if (changes == null)
                            {
                                continue;
                            }

                            this.itemManager.ChangeSelectiveSyncSettings(changes);
                        }
                    })
                    .Await();
            }
            catch (CouldNotCreateMappingException e)
            {
                // Each catch branch sets HasSaveErrors and logs before telling the user, and none
                // rethrows, so callers check the flag after SaveChanges returns.
                HasSaveErrors = true;
                Logger.Error(e, "Error while creating mapping");

                if (e.Reason == CouldNotCreateMappingReason.RedirectedNetworkFolder)
                {
                    // The message is built from the Name of the local path that the exception
                    // carries.
                    dialogManager.ShowDialog(string.Format("Your IT Administrator requires you to backup {0}, but {0} folder redirected to a network drive, and as such, cannot be synced. ", LocalPath.Create(e.LocalPath).Name), DialogType.Warning);
                }
                else
                {
                    dialogManager.ShowDialog(string.Format("Failed to create mapping: {0}", e.GetDisplayMessage()), DialogType.Ok);
                }
            }
            catch (CouldNotRemoveMappingException e)
            {
                HasSaveErrors = true;
                Logger.Error(e, "Error while removing mapping");
                // This message shows the exception's Reason value rather than a display message.
                dialogManager.ShowDialog(string.Format("Failed to remove mapping: {0}", e.Reason), DialogType.Ok);
            }
            catch (Exception e)
            {
                HasSaveErrors = true;
                Logger.Error(e, "Failed to apply new folder policy");
                // Any other failure gets a generic message; the details go only to the log.
                dialogManager.ShowDialog("Error occurred while saving changes", DialogType.Ok);
            }
        }
    }
}
