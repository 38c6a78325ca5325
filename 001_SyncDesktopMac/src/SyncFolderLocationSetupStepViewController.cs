/*
 * Setup step that lets the user choose where the sync folder will be created. The constructor
 * seeds the path from configuration, and AwakeFromNib shows that path's parent in a path control.
 * Each selection appends the sync folder name, validates the result and raises NextEnabledChanged
 * with the outcome. Next then writes the last valid path to Configuration on a background thread.
 */
using System;
using Foundation;
using System.Threading.Tasks;
using AppKit;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Diagnostics;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Common.UI;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Notification;
using Sync.Desktop.Core.Common.MappingsValidation;
using Sync.Common.Contracts;

namespace Sync.Desktop.Mac
{
    [Register ("SyncFolderLocationSetupStepViewController")]
    public partial class SyncFolderLocationSetupStepViewController : NSViewController , ISetupStepViewController
    {
        private readonly IDesktopApplicationService applicationService;

        private readonly IInitialSyncFolderPathValidator initialSyncFolderPathValidator;

        private readonly IFileSystem fileSystem;

        private readonly IConfigurationManager configurationManager;

        /// <summary>
        /// Holds the last path that passed validation, or the configured value if no selection has
        /// passed yet, so a rejected selection never replaces it.
        /// </summary>
        private string syncFolderPath;

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public SyncFolderLocationSetupStepViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SyncFolderLocationSetupStepViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Requires all four services to be non-null. The initial sync folder path is read from
        /// configuration here, before the nib loads and AwakeFromNib uses it.
        /// </summary>
        public SyncFolderLocationSetupStepViewController(IDesktopApplicationService applicationService, IInitialSyncFolderPathValidator initialSyncFolderPathValidator, IFileSystem fileSystem, IConfigurationManager configurationManager) : base("SyncFolderLocationSetupStepView", NSBundle.MainBundle)
        {
            Guard.NotNull(applicationService, "applicationService");
            Guard.NotNull(initialSyncFolderPathValidator, "initialSyncFolderPathValidator");
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(configurationManager, "configurationManager");

            this.fileSystem = fileSystem;
            this.initialSyncFolderPathValidator = initialSyncFolderPathValidator;
            this.applicationService = applicationService;
            this.configurationManager = configurationManager;

            syncFolderPath = configurationManager.SyncFolderPath;

            Initialize();
        }

        public new SyncFolderLocationSetupStepView View
        {
            get { return (SyncFolderLocationSetupStepView)base.View; }
        }

        #region ISetupStepViewController

        /// <summary>
        /// Runs when the user picks an entry in the path control. It points the control at the
        /// clicked item, so the displayed path follows the selection.
        /// </summary>
        [Action("SelectedPathChanged:")]
        private void SelectedPathChanged(NSPathControl sender)
        {
            NSUrl url = sender.ClickedPathItem.Url;

            sender.Url = url;

            // The user picks the parent directory. For example, choosing "/Users/me/Documents"
            // makes the candidate "/Users/me/Documents/" followed by the sync folder name.
            LocalPath newSyncFolder = LocalPath.Create(url.Path).Append(Resources.CommonResources.SyncFolderName);

            Logger.Info("Validating new path {0}", newSyncFolder);

            var validationResult = initialSyncFolderPathValidator.ValidateInitialSyncFolderPath(newSyncFolder);

            // Every result other than ValidationSucceeded disables Next and shows a red message
            // for that result. Success hides the message, stores the path and enables Next.
            if(validationResult == MappedFolderLocalValidationResult.ValidationSucceeded)
            {
                ValidationErrorMessage.Hidden = true;
                syncFolderPath = newSyncFolder;
                this.RaiseEvent(NextEnabledChanged, new NextEnabledChangedEventArgs(true));
            }
            else
            {
                this.RaiseEvent(NextEnabledChanged, new NextEnabledChangedEventArgs(false));
                ValidationErrorMessage.AttributedStringValue = GetValidationErrorMessage(validationResult);
                ValidationErrorMessage.Hidden = false;
            }
        }

        /// <summary>
        /// Raised on every selection, with true after a successful validation and false otherwise.
        /// </summary>
        public event EventHandler<NextEnabledChangedEventArgs> NextEnabledChanged;

        public string StepTitle
        {
            get
            {
                return string.Format("{0} Location", Resources.CommonResources.ApplicationDisplayName);
            }
        }

        public NSView SetupStepView
        {
            get
            {
                return View;
            }
        }

        public bool IsFinalStep
        {
            get
            {
                return false;
            }
        }

        public SetupStep Step { 
            get
            {
                return SetupStep.SelectFileSyncLocation;
            }
        }

        public WelcomeTourConfiguration Configuration { get; set; }

        /// <summary>
        /// Configuration must be assigned before this is called. It must also run on the UI thread,
        /// because the continuation is scheduled on the current synchronization context.
        /// </summary>
        public void Next()
        {
            UIThreadHelper.EnsureRunningOnUIThread();
            Task.Factory.StartOnAnotherThread(() =>
            {
                Logger.Info("Setting sync folder path {0}", syncFolderPath);

                Configuration.SetSyncFolderPath(syncFolderPath);

            }).ContinueWith(task =>
            {
                // A fault from the background write is rethrown through the UI synchronization
                // context, so its base exception surfaces on the UI thread instead of staying
                // inside the task.
                if (task.Status == TaskStatus.Faulted)
                {
                    System.Threading.SynchronizationContext.Current.Post((s) =>
                    {
                        throw task.Exception.GetBaseException();

                    }, null);
                }
                    
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        #endregion // ISetupStepViewController

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            ValidationErrorMessage.Hidden = true;

            WordingLabel.StringValue = string.Format("Please choose {0} location.", Resources.CommonResources.SyncFolderName);

            // Shows the parent of the stored path, because SelectedPathChanged appends the sync
            // folder name to whatever directory is chosen.
            PathSelector.Url = new NSUrl(LocalPath.Create(syncFolderPath).Parent, true);
        }

        /// <summary>
        /// Turns a validation result into red text, taking the wording from
        /// SyncFolderLocationSelectionMessages.
        /// </summary>
        private static NSAttributedString GetValidationErrorMessage(MappedFolderLocalValidationResult validationResult)
        {
            var attributes = new NSMutableDictionary ();
            attributes.Add(NSStringAttributeKey.ForegroundColor, NSColor.Red);

            return new NSAttributedString (SyncFolderLocationSelectionMessages.GetErrorMessage (validationResult), attributes);
        }

        private void Initialize()
        {
        }
    }
}
