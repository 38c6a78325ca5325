/*
 * Drives a settings tab where the user picks which top-level locations are synced, plus a sheet
 * listing what the schedule policy excludes. AwakeFromNib fills the two explanatory labels, builds
 * a table data source and a table delegate from the injected services, and attaches both to the
 * folder table. SaveChanges and CanClose later go through that same delegate, so AwakeFromNib must
 * have run first. ShowExclusionsView copies the schedule policy rules into two read-only text
 * views, resizes and restacks the sheet's controls to fit that text, and shows it as a sheet on
 * the parent window; CloseExclusionsView dismisses it.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.Policies;
using Sync.Common.Entities.Policies.Rules;
using Sync.Common.ServiceClients.Metadata;
using Sync.Common.Utils;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Indexer;
using Sync.Desktop.Core.Policies;
using Sync.Desktop.Resources;
using PolicyType = Sync.Common.Entities.Policies.PolicyType;
using Sync.Desktop.Common.UI.Dialogs;
using Sync.Desktop.Mac.Base;

namespace Sync.Desktop.Mac
{
    public partial class FolderSelectionTabViewController : TabItemViewControllerWithParentWindow
    {
        /// <summary>
        /// One logger shared by all instances of this controller, used for save and layout progress
        /// messages.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared by the table data source and the table delegate, so both work from the same set
        /// of top-level folder wrappers.
        /// </summary>
        private readonly ITopLevelFoldersWrappersProvider topLevelFoldersWrappersProvider;
        private readonly IItemManager itemManager;
        private readonly IApplicationService applicationService;
        private readonly IDialogManager dialogManager;
        private readonly IPolicyManager policyManager;

        /// <summary>
        /// Created in LoadTopLevelFolders and set as the table's DataSource in AwakeFromNib; null
        /// before that.
        /// </summary>
        private TopLevelFoldersListDataSource topLevelFolders;
        /// <summary>
        /// Handles the table's rows and holds the pending changes; SaveChanges and CanClose both
        /// delegate to it.
        /// </summary>
        private TopLevelFoldersCommandsTableViewDelegate topLeveleFoldersTableDelegate;

        /// <summary>
        /// Loads the "FolderSelectionTabView" nib from the main bundle, and passes each dependency
        /// to Guard.NotNull before storing it.
        /// </summary>
        public FolderSelectionTabViewController(IApplicationService applicationService,
            IItemManager itemManager, ITopLevelFoldersWrappersProvider topLevelFoldersWrappersProvider,
            IPolicyManager policyManager, IDialogManager dialogManager)
            : base("FolderSelectionTabView", NSBundle.MainBundle)
        {
            Guard.NotNull(applicationService, "applicationService");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(topLevelFoldersWrappersProvider, "topLevelFoldersWrappersProvider");
            Guard.NotNull(policyManager, "policyManager");
            Guard.NotNull(dialogManager, "dialogManager");

            Initialize();          

            this.applicationService = applicationService;
            this.policyManager = policyManager;
            this.itemManager = itemManager;
            this.topLevelFoldersWrappersProvider = topLevelFoldersWrappersProvider;
            this.dialogManager = dialogManager;
        }

        /// <summary>
        /// Hides the base View with the concrete nib view type; the cast throws
        /// InvalidCastException if the nib's view is of another class.
        /// </summary>
        public new FolderSelectionTabView View
        {
            get { return (FolderSelectionTabView)base.View; }
        }

        /// <summary>
        /// False while the table delegate reports save errors, so the user can be kept on this tab
        /// until they are dealt with; this reads the delegate built during AwakeFromNib.
        /// </summary>
        public bool CanClose
        {
            get { return !topLeveleFoldersTableDelegate.HasSaveErrors; }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // Both labels put the application display name into the {0} placeholder twice.
            selelectiveSyncTitleLabel.StringValue = String.Format("Select locations on your computer you want to backup & sync to {0}. These locations will remain synced to {0} in real-time", CommonResources.ApplicationDisplayName);
            selectiveSyncUncheckText.StringValue = String.Format(@"If you uncheck one of the options below, the files in those locations will remain on your computer and on {0}, but will not be synced going forward", CommonResources.ApplicationDisplayName);

            // Must come before the two assignments below, otherwise the table would get null as
            // its data source and delegate.
            LoadTopLevelFolders();

            topFoldersList.DataSource = topLevelFolders;
            topFoldersList.Delegate = topLeveleFoldersTableDelegate;
        }

        /// <summary>
        /// Checks the dependencies again, then lets the table delegate persist the folder choices.
        /// The success message is logged only if that call returns without throwing.
        /// </summary>
        public void SaveChanges()
        {
            VerifyConfigured();
            topLeveleFoldersTableDelegate.SaveChanges();
            
            Logger.Info("Settings for folders successfully saved.");
        }

        /// <summary>
        /// Extends the base check with the five services this controller needs, throwing
        /// InvalidOperationException for the first one that is null.
        /// </summary>
        protected override void VerifyConfigured()
        {
            base.VerifyConfigured();
            if (applicationService == null) 
            {
                throw new InvalidOperationException("Application sevice instance was not set.");
            }
            if (policyManager == null) 
            {
                throw new InvalidOperationException("Policy manager service instance was not set");
            }
            if (dialogManager == null) 
            {
                throw new InvalidOperationException("Dialog Manager is not set");
            }
            if (itemManager == null) 
            {
                throw new InvalidOperationException("Item manager is not set");
            }
            if (topLevelFoldersWrappersProvider == null) 
            {
                throw new InvalidOperationException("TopLevelFoldersWrappersProvider instance was not set");
            }
        }

        /// <summary>
        /// OrderOut hides the panel and EndSheet ends the sheet session opened by
        /// ShowExclusionsView on the parent window.
        /// </summary>
        partial void CloseExclusionsView(NSObject sender)
        {
            exclusionsView.OrderOut(this);
            NSApplication.SharedApplication.EndSheet(exclusionsView);
        }

        partial void ShowExclusionsView(NSObject sender)
        {
            // Only the rule set for PolicyType.Schedule is read, the same policy type the table
            // delegate is built with.
            var rules = applicationService.GetSchedulePolicyRuleSet(PolicyType.Schedule).GetPolicyRules();

            excludedFileTypesText.Editable = false;
            // All rules' extensions are flattened into one comma-separated line, and the view is
            // made read-only because it only displays them.
            excludedFileTypesText.Value = String.Join(",", rules.SelectMany(rule => rule.Extensions));

            excludedFoldersText.Editable = false;
            // Each filter from every rule goes on its own line behind a bullet and two spaces.
            excludedFoldersText.Value = String.Join(Environment.NewLine,
                rules.SelectMany(r => r.Filters).Select(x => String.Format("•  {0}", x)));

            // Sizes must be worked out after the text is set, because the measurement reads the
            // text views' current values.
            RecalculateSizesForExclusionsView();
            NSApplication.SharedApplication.BeginSheet(exclusionsView, ParentWindow);
        }

        private void LoadTopLevelFolders()
        {
            VerifyConfigured();
            
            // The data source and the delegate are new objects on each call, and both take the
            // shared wrappers provider.
            topLevelFolders = new TopLevelFoldersListDataSource(topLevelFoldersWrappersProvider);
            topLeveleFoldersTableDelegate = new TopLevelFoldersCommandsTableViewDelegate(this.ParentWindow,
                itemManager, policyManager, topLevelFoldersWrappersProvider, dialogManager, PolicyType.Schedule, false);
        }

        /// <summary>
        /// Measures both text blocks, clamps each to between 100 and 230 points, sizes the panel to
        /// fit, then stacks the controls upward from the bottom edge.
        /// </summary>
        private void RecalculateSizesForExclusionsView()
        {
            // An empty text view keeps its list at the 230-point maximum.
            nfloat minFileTypesHeight = 230;
            nfloat minFolderHeight = 230;

            Logger.Info ("Recalculating window size");
            // Set up the attributes for the font
            var attributes = new NSMutableDictionary();
            // The text is measured in 12-point Helvetica.
            attributes.Add(NSStringAttributeKey.Font, NSFont.FromFontName("Helvetica", 12));	
            Logger.Info ("Fonts are set");

            // Calculate the rect that the text will need
            if (!String.IsNullOrEmpty(excludedFileTypesText.Value)) {
                // Width is fixed to the text view's width so wrapping is counted, and the height
                // limit of 100000 leaves the height in practice unbounded. For example, a measured
                // height of 40 becomes 100 after clamping, and 500 becomes 230.
                var fileTypesBounds = new NSAttributedString(excludedFileTypesText.Value, attributes).BoundingRectWithSize(
                    new CoreGraphics.CGSize(excludedFileTypesText.Frame.Width, 100000), 
                    NSStringDrawingOptions.UsesLineFragmentOrigin);
                minFileTypesHeight = GetAdjustedHeight(fileTypesBounds.Height);
            }
            if (!String.IsNullOrEmpty(excludedFoldersText.Value)) {
                var foldersBounds = new NSAttributedString(excludedFoldersText.Value, attributes).BoundingRectWithSize(
                    new CoreGraphics.CGSize(excludedFoldersText.Frame.Width, 100000), 
                    NSStringDrawingOptions.UsesLineFragmentOrigin);
                minFolderHeight = GetAdjustedHeight(foldersBounds.Height);
            }

            // The fixed margins add up to 132 points, so the content height is 132 plus the close
            // button, both list heights, both comments and both titles. With both lists at 230,
            // that is 592 plus the five controls' heights.
            var nonEditableSectionHeights = /*margin*/20 + closeButton.Frame.Height + minFolderHeight
                + /*margin*/24 + excludedFoldersComment.Frame.Height
                + /*margin*/16 + excludedFoldersTitle.Frame.Height
                + /*margin*/8 + minFileTypesHeight
                + /*margin*/20 + excludedFilesComment.Frame.Height
                + /*margin*/16 + excludedFilesTitle.Frame.Height
                + /*margin*/8 + /*margin*/20;

            // Only the height changes; the panel keeps its current width.
            exclusionsView.SetContentSize(new CoreGraphics.CGSize(exclusionsView.Frame.Width, nonEditableSectionHeights));

            // CGRect.Top is the Y origin, so each following control is placed at the top edge of
            // the one below plus a gap: 24 above the button, 16 above each list, 8 above each
            // comment, and 20 between the folders title and the files list.
            closeButton.Frame = new CoreGraphics.CGRect(closeButton.Frame.Left, 20, closeButton.Frame.Width, closeButton.Frame.Height);

            ignoredFoldersScroll.Frame = new CoreGraphics.CGRect(ignoredFoldersScroll.Frame.Left, 
                closeButton.Frame.Top + closeButton.Frame.Height + 24, ignoredFoldersScroll.Frame.Width, minFolderHeight);
            excludedFoldersComment.Frame = new CoreGraphics.CGRect(excludedFoldersComment.Frame.Left, 
                ignoredFoldersScroll.Frame.Top + ignoredFoldersScroll.Frame.Height + 16, excludedFoldersComment.Frame.Width, 
                excludedFoldersComment.Frame.Height);
            // Both titles take their X position from the left edge of the list scroll view below
            // them.
            excludedFoldersTitle.Frame = new CoreGraphics.CGRect(ignoredFoldersScroll.Frame.Left, 
                excludedFoldersComment.Frame.Top + excludedFoldersComment.Frame.Height + 8, excludedFoldersTitle.Frame.Width, 
                excludedFoldersTitle.Frame.Height);

            ignoredFilesScroll.Frame = new CoreGraphics.CGRect(ignoredFilesScroll.Frame.Left, 
                excludedFoldersTitle.Frame.Top + excludedFoldersTitle.Frame.Height + 20, ignoredFilesScroll.Frame.Width, minFileTypesHeight);
            excludedFilesComment.Frame = new CoreGraphics.CGRect(excludedFilesComment.Frame.Left, 
                ignoredFilesScroll.Frame.Top + ignoredFilesScroll.Frame.Height + 16, excludedFilesComment.Frame.Width, 
                excludedFilesComment.Frame.Height);
            excludedFilesTitle.Frame = new CoreGraphics.CGRect(ignoredFilesScroll.Frame.Left, 
                excludedFilesComment.Frame.Top + excludedFilesComment.Frame.Height + 8, excludedFilesTitle.Frame.Width, 
                excludedFilesTitle.Frame.Height);
        }
        /// <summary>
        /// Clamps a measured text height to the range 100 to 230 and returns values in between
        /// unchanged; for example, 150 stays 150.
        /// </summary>
        private nfloat GetAdjustedHeight(nfloat height)
        {
            nfloat minimumHeight = 100.0f;
            nfloat maximumHeight = 230.0f;
            if (height >= maximumHeight) {
                return maximumHeight;
            } 
            if (height <= minimumHeight) {
                return minimumHeight;
            }
            return height;
        }

        private void Initialize()
        {
        }
    }
}
