namespace Sync.Desktop.Mac
{
    using System;
    using System.CodeDom.Compiler;

    using AppKit;
    using Foundation;

    using NLog;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.Policies;
    using Sync.Desktop.Common.UI.Dialogs;
    using Sync.Desktop.Core.Application;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Policies;
    using Sync.Desktop.Resources;

    [Register("FoldersToSyncSetupStepViewController")]
    public class FoldersToSyncSetupStepViewController : NSViewController, ISetupStepViewController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly ITopLevelFoldersWrappersProvider topLevelFoldersWrappersProvider;
        private readonly IDesktopApplicationService applicationService;
        private readonly IItemManager itemManager;
        private readonly IPolicyManager policyManager;
        private readonly IDialogManager dialogManager;
        private readonly NSWindow parentWindow;

        private TopLevelFoldersListDataSource topLevelFoldersDataSource;
        private TopLevelFoldersCommandsTableViewDelegate topLevelFoldersTableDelegate;

        public FoldersToSyncSetupStepViewController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public FoldersToSyncSetupStepViewController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        public FoldersToSyncSetupStepViewController(
            ITopLevelFoldersWrappersProvider topLevelFoldersWrapperProvider,
            IItemManager itemManager,
            IPolicyManager policyManager,
            IDialogManager dialogManager, 
            IDesktopApplicationService applicationService,
            NSWindow parentWindow)
            : base("FoldersToSyncSetupStepView", NSBundle.MainBundle)
        {
            Guard.NotNull(topLevelFoldersWrapperProvider, "topLevelFoldersWrapperProvider");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(policyManager, "policyManager");
            Guard.NotNull(parentWindow, "parentWindow");
            Guard.NotNull(applicationService, "applicationService");

            this.topLevelFoldersWrappersProvider = topLevelFoldersWrapperProvider;
            this.applicationService = applicationService;
            this.itemManager = itemManager;
            this.policyManager = policyManager;
            this.dialogManager = dialogManager;
            this.parentWindow = parentWindow;
            Initialize();
        }

        public event EventHandler<NextEnabledChangedEventArgs> NextEnabledChanged;

        public new FoldersToSyncSetupStepView View
        {
            get { return (FoldersToSyncSetupStepView)base.View; }
        }

        public string StepTitle
        {
            get
            {
                return "Folders to sync";
            }
        }

        public NSView SetupStepView
        {
            get { return this.View; }
        }

        public bool IsFinalStep
        {
            get { return true; }
        }

        public SetupStep Step
        {
            get { return SetupStep.FoldersToSync; }
        }

        public WelcomeTourConfiguration Configuration { get; set; }

        public void Next()
        {
            Logger.Info("Saving selective sync settings...");

            try
            {
                this.topLevelFoldersTableDelegate.SaveChanges();
            }
            finally
            {
                applicationService.OnSelectiveSyncSettingsReceived();
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // compose wording(s)
            string fullCompanyName = CommonResources.ApplicationDisplayName;
            selectLocationsWording.StringValue = string.Format("Select which locations on your computer you want to backup & sync to {0}. These locations will remain synced to {0} in real-time.", fullCompanyName);
            uncheckWording.StringValue = string.Format("If you uncheck one of the options below, the files in those locations will remain on your computer and on {0}, but will not be synced going forward.", fullCompanyName);

            // load the top level folders
            this.LoadTopLevelFolders();
            this.topLevelFolders.DataSource = this.topLevelFoldersDataSource;
            this.topLevelFolders.Delegate = this.topLevelFoldersTableDelegate;
        }

        private void LoadTopLevelFolders()
        {
            topLevelFoldersDataSource =
                new TopLevelFoldersListDataSource(this.topLevelFoldersWrappersProvider);

            topLevelFoldersTableDelegate = new TopLevelFoldersCommandsTableViewDelegate(
                this.parentWindow,
                this.itemManager,
                this.policyManager,
                this.topLevelFoldersWrappersProvider,
                this.dialogManager,
                PolicyType.Admin,
                true);
        }

        // Shared initialization code
        private void Initialize()
        {
        }

        #region Designer Members

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        private NSTextField selectLocationsWording { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        private NSTableView topLevelFolders { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        private NSTextField uncheckWording { get; set; }

        [GeneratedCode("iOS Designer", "1.0")]
        private void ReleaseDesignerOutlets()
        {
            if (this.topLevelFolders != null)
            {
                this.topLevelFolders.Dispose();
                this.topLevelFolders = null;
            }

            if (this.uncheckWording != null)
            {
                this.uncheckWording.Dispose();
                this.uncheckWording = null;
            }

            if (this.selectLocationsWording != null)
            {
                this.selectLocationsWording.Dispose();
                this.selectLocationsWording = null;
            }
        }

        #endregion
    }
}
