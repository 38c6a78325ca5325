/*
 * Runs the first-run setup window. A table lists the setup steps, a box shows the active step's
 * view, and a Next button advances through the steps. InitializeFirstStep must be called before
 * the window loads or is shown, because AwakeFromNib, ShowModalWindow and SetCurrentStep all call
 * EnsureInitialized, which throws otherwise. The chosen first step is applied when the table is
 * about to draw its last row. After that, the active step's NextEnabledChanged event drives the
 * Next button, and registration failures hide the progress view again. Closing goes through the
 * window delegate: an invalid welcome tour configuration keeps the window open behind an error
 * sheet, and a modal close raises one of two outcome events.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.Contacts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Common.UI;
using Sync.Desktop.Common.UI.Dialogs;
using Sync.Desktop.Common.UI.Setup;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.MappingsValidation;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Policies;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Mac.Setup
{
    [Register("InitialSetupViewContainerWindowController")]
    public class InitialSetupViewContainerWindowController : NSWindowController
    {
        /// <summary>
        /// Step passed to InitializeFirstStep; it becomes active only once the steps table signals
        /// that it is about to draw its last row.
        /// </summary>
        SetupStep initialStep;
        /// <summary>
        /// Set by ShowModalWindow; WindowWillClose stops the modal session and raises an outcome
        /// event only when this is true.
        /// </summary>
        bool isModal;
        readonly InitialSetupViewContainerWindowDelegate windowDelegate;
        /// <summary>
        /// Set when Next is clicked while the final step is current; WindowWillClose uses it to
        /// choose between opening the sync folder and skipping setup.
        /// </summary>
        bool finalStepPassed;
        /// <summary>
        /// Enforces the call order: InitializeFirstStep sets it once, and EnsureInitialized throws
        /// while it is false.
        /// </summary>
        bool initialized;
        SetupStepsTableDataSource setupStepsTableDataSource;
        readonly IDesktopApplicationService applicationService;
        readonly IInitialSyncFolderPathValidator initialSyncFolderPathValidator;
        readonly IFileSystem fileSystem;
        readonly ITopLevelFoldersWrappersProvider topLevelFoldersWrappersProvider;
        readonly IPolicyManager policyManager;
        readonly IItemManager itemManager;
        readonly IDialogManager dialogManager;
        readonly IConfigurationManager configurationManager;
        readonly ISyncFolderPathStartupValidator syncFolderPathStartupValidator;
        readonly IApplicationShutdownManager applicationShutdownManager;
        readonly WelcomeTourConfiguration welcomeTourConfiguration;
        /// <summary>
        /// Stays None until the first SetCurrentStep. It tells SetCurrentStep which step's handler
        /// to remove, and tells NextButtonClicked which controller to advance.
        /// </summary>
        SetupStep currentSetupStep;
        SetupStepsTableViewDelegate stepsTableViewDelegate;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Ctors and events

        public InitialSetupViewContainerWindowController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public InitialSetupViewContainerWindowController(NSCoder coder) : base(coder)
        {
        }

        public InitialSetupViewContainerWindowController(IDesktopApplicationService applicationService, IInitialSyncFolderPathValidator initialSyncFolderPathValidator, IFileSystem fileSystem, ITopLevelFoldersWrappersProvider topLevelFoldersWrappersProvider, IPolicyManager policyManager, IItemManager itemManager, IDialogManager dialogManager, IConfigurationManager configurationManager, ISyncFolderPathStartupValidator syncFolderPathStartupValidator, IApplicationShutdownManager applicationShutdownManager, IWelcomeTourConfigurationFactory welcomeTourConfigurationFactory) : base("InitialSetupViewContainerWindow")
        {
            Guard.NotNull(applicationService, "applicationService");
            Guard.NotNull(initialSyncFolderPathValidator, "initialSyncFolderPathValidator");
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(topLevelFoldersWrappersProvider, "topLevelFoldersWrappersProvider");
            Guard.NotNull(policyManager, "policyManager");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(dialogManager, "dialogManager");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(syncFolderPathStartupValidator, "syncFolderPathStartupValidator");
            Guard.NotNull(applicationShutdownManager, "applicationShutdownManager");
            Guard.NotNull(welcomeTourConfigurationFactory, "welcomeTourConfigurationFactory");

            this.applicationService = applicationService;
            this.initialSyncFolderPathValidator = initialSyncFolderPathValidator;
            this.fileSystem = fileSystem;
            this.topLevelFoldersWrappersProvider = topLevelFoldersWrappersProvider;
            this.policyManager = policyManager;
            this.itemManager = itemManager;
            this.dialogManager = dialogManager;
            this.configurationManager = configurationManager;
            this.syncFolderPathStartupValidator = syncFolderPathStartupValidator;
            this.applicationShutdownManager = applicationShutdownManager;

            welcomeTourConfiguration = welcomeTourConfigurationFactory.Create();

            // The handler switches to the UI thread before touching outlets. It undoes what
            // NextButtonClicked did, hiding the progress view and re-enabling Next, so the current
            // step can be submitted again.
            this.applicationService.ClientRegistrationFailed += (sender, e) =>
            {
                UIThreadHelper.ExecuteOnUIThread(() =>
                {
                    SetProgressVisibility(false);
                    nextButton.Enabled = true;
                });
            };

            // None means no step handler is subscribed yet, so the first SetCurrentStep skips the
            // unsubscribe.
            currentSetupStep = SetupStep.None;
            // The delegate forwards the window's close callbacks back to this controller;
            // AwakeFromNib attaches it to the window.
            windowDelegate = new InitialSetupViewContainerWindowDelegate(this);
        }

        public event EventHandler SkipSetupStepsRequested;
        public event EventHandler OpenSyncFolderRequested;
        #endregion

        #region Public properties
        
        /// <summary>
        /// Casts the base window to the nib's window class; a direct cast throws if the nib holds
        /// another window type.
        /// </summary>
        public new InitialSetupViewContainerWindow Window
        {
            get { return (InitialSetupViewContainerWindow)base.Window; }
        }

        #endregion

        #region Implementation of protected methods of NSObject

        public override void AwakeFromNib()
        {
            // Throws if InitializeFirstStep was not called before the window was loaded from the
            // nib.
            EnsureInitialized();
            base.AwakeFromNib();

            // Initialisations
            Window.Title = CommonResources.ApplicationDisplayName;

            Logger.Info("Creating setup steps views");

            ErrorMessageLabel.StringValue = WelcomeTourMessages.ConfigurationInvalidMessage;

            var setupStepsControllers = new List<ISetupStepViewController>();
            // Team users get no client category step, so they see two step controllers and
            // everyone else sees three.
            if (configurationManager.CurrentUserType != ContactType.Team)
            {
                setupStepsControllers.Add(new ClientCategorySetupStepViewController(applicationService));
            }

            setupStepsControllers.AddRange(new List<ISetupStepViewController>
            {
                new SyncFolderLocationSetupStepViewController(applicationService, initialSyncFolderPathValidator, fileSystem, configurationManager),
                new FoldersToSyncSetupStepViewController(topLevelFoldersWrappersProvider, itemManager, policyManager, dialogManager, applicationService, Window)
            });


            setupStepsTableDataSource = new SetupStepsTableDataSource(setupStepsControllers);

            stepsTableViewDelegate = new SetupStepsTableViewDelegate();
            // The step is applied through an asynchronous UI-thread call, not inside the table
            // delegate's callback, and it uses whatever initialStep holds at that moment.
            stepsTableViewDelegate.WillDisplayLastRow += (sender, e) =>
            {
                UIThreadHelper.ExecuteAsyncOnUIThread(() =>
                {
                    SetCurrentStep(initialStep);
                });
            };

            stepsList.DataSource = setupStepsTableDataSource;
            stepsList.Delegate = stepsTableViewDelegate;
            // Close handling only takes effect from here on, once the window is loaded.
            Window.Delegate = windowDelegate;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Blocks in a modal loop until WindowWillClose calls StopModal. isModal is set before the
        /// loop starts so that the close handling sees it.
        /// </summary>
        public void ShowModalWindow()
        {
            EnsureInitialized();
            isModal = true;
            Window.ReleasedWhenClosed = true;
            NSApplication.SharedApplication.RunModalForWindow(Window);
        }

        /// <summary>
        /// Must be called once, before the window is loaded or shown; a second call throws, so the
        /// first step cannot be changed this way later.
        /// </summary>
        public void InitializeFirstStep(SetupStep step)
        {
            if (initialized)
            {
                throw new InvalidOperationException("Already initialized");
            }

            initialStep = step;
            initialized = true;
        }

        /// <summary>
        /// Swaps the step's view into the containing box in place of the current one and moves the
        /// Next-enabled subscription from the previous step to this one. It then hands the step the
        /// shared welcome tour configuration. For example, moving from the folder location step to
        /// the folders step removes the location step's handler, so that step can no longer toggle
        /// Next.
        /// </summary>
        public void SetCurrentStep(SetupStep step)
        {
            EnsureInitialized();
            var stepController = setupStepsTableDataSource[step];
            stepsTableViewDelegate.SetActiveStep(step);
            StepTitle.StringValue = stepController.StepTitle;

            // The button title is changed only here, for the final step; other steps do not set it
            // back.
            if (stepController.IsFinalStep)
            {
                nextButton.Title = string.Format("Open {0}", CommonResources.SyncFolderName);
            }

            // The new view takes the old view's frame so it fills the same area. setupStepView is
            // then pointed at the new view, so the next swap and SetProgressVisibility act on it.
            stepController.SetupStepView.Frame = setupStepView.Frame;
            containingBox.ReplaceSubviewWith(setupStepView, stepController.SetupStepView);
            setupStepView = stepController.SetupStepView;
            // Skipped on the first call, when no step handler is attached yet.
            if (currentSetupStep != SetupStep.None)
            {
                setupStepsTableDataSource[currentSetupStep].NextEnabledChanged -= CurrentStepOnNextEnabledChanged;
            }
            currentSetupStep = step;
            // Each newly shown step starts with progress hidden and Next enabled; the step can
            // then turn Next off through its event.
            SetProgressVisibility(false);
            nextButton.Enabled = true;
            stepController.NextEnabledChanged += CurrentStepOnNextEnabledChanged;
            stepController.Configuration = welcomeTourConfiguration;
        }

        /// <summary>
        /// Returning false keeps the window open and shows the error panel as a sheet. The panel's
        /// actions then either dismiss the sheet or drop the local configuration and shut down. A
        /// null configuration never blocks closing.
        /// </summary>
        public bool WindowShouldClose()
        {
            if (welcomeTourConfiguration != null && !welcomeTourConfiguration.IsValid())
            {
                NSApplication.SharedApplication.BeginSheet(ErrorMessageWindow, Window);
                return false;
            }
            return true;

        }
        /// <summary>
        /// Only a modal session reports an outcome. Passing the final step asks for the sync folder
        /// to open; any other close, such as the user closing the window early, counts as skipping
        /// setup.
        /// </summary>
        public void WindowWillClose()
        {
            if (isModal)
            {
                NSApplication.SharedApplication.StopModal();
                if (finalStepPassed)
                {
                    OpenSyncFolderRequested.RaiseEvent(this);
                }
                else
                {
                    SkipSetupStepsRequested.RaiseEvent(this);
                }
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Copies the active step's Next availability onto the button; only the current step is
        /// subscribed, so earlier steps cannot affect it.
        /// </summary>
        void CurrentStepOnNextEnabledChanged(object sender, NextEnabledChangedEventArgs e)
        {
            nextButton.Enabled = e.NewValue;
        }

        private void EnsureInitialized()
        {
            if (!initialized)
            {
                throw new InvalidOperationException("First step not initialized");
            }
        }

        /// <summary>
        /// Shows either the step content and title or the loading text and indicator, never both.
        /// The indicator animates only while it is visible.
        /// </summary>
        void SetProgressVisibility(bool isVisible)
        {
            setupStepView.Hidden = isVisible;
            StepTitle.Hidden = isVisible;
            loadinWording.Hidden = !isVisible;
            loadingIndicator.Hidden = !isVisible;

            if (isVisible)
            {
                loadingIndicator.StartAnimation(this);
            }
            else
            {
                loadingIndicator.StopAnimation(this);
            }
        }

        #endregion

        #region private Members

        [Outlet]
        NSBox containingBox { get; set; }

        [Outlet]
        NSTextField ErrorMessageLabel { get; set; }

        [Outlet]
        NSPanel ErrorMessageWindow { get; set; }

        [Outlet]
        NSProgressIndicator loadingIndicator { get; set; }

        [Outlet]
        NSTextField loadinWording { get; set; }

        [Outlet]
        NSButton nextButton { get; set; }

        [Outlet]
        NSView setupStepView { get; set; }

        [Outlet]
        NSTableView stepsList { get; set; }

        [Outlet]
        NSTextField StepTitle { get; set; }

        /// <summary>
        /// Gives up on setup: the local configuration is dropped before the application shuts down.
        /// </summary>
        [Action("ErrorWindowClose:")]
        void ErrorWindowClose(NSObject sender)
        {
            applicationService.DropLocalConfiguration();
            applicationShutdownManager.Shutdown();
        }

        /// <summary>
        /// Removes the sheet and leaves the setup window open so the user can carry on with the
        /// current step.
        /// </summary>
        [Action("ErrorWindowContinue:")]
        void ErrorWindowContinue(NSObject sender)
        {
            ErrorMessageWindow.OrderOut(sender);
            NSApplication.SharedApplication.EndSheet(ErrorMessageWindow);
        }

        /// <summary>
        /// Next is disabled first so repeated clicks are ignored while the step works. Non-final
        /// steps show the progress view until SetCurrentStep or a registration failure resets it.
        /// IsFinalStep is read again after Next() on whichever step is current then. If it is
        /// final, the window closes, and WindowWillClose raises OpenSyncFolderRequested in a modal
        /// session.
        /// </summary>
        [Action("NextButtonClicked:")]
        void NextButtonClicked(NSButton sender)
        {
            nextButton.Enabled = false;
            if (!setupStepsTableDataSource[currentSetupStep].IsFinalStep)
            {
                SetProgressVisibility(true);
            }
            setupStepsTableDataSource[currentSetupStep].Next();
            if (setupStepsTableDataSource[currentSetupStep].IsFinalStep)
            {
                finalStepPassed = true;
                Window.Close();
            }
        }

        #endregion

        /// <summary>
        /// Disposes each outlet and clears the reference; the null checks make a second call do
        /// nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (containingBox != null)
            {
                containingBox.Dispose();
                containingBox = null;
            }
            if (ErrorMessageLabel != null)
            {
                ErrorMessageLabel.Dispose();
                ErrorMessageLabel = null;
            }
            if (ErrorMessageWindow != null)
            {
                ErrorMessageWindow.Dispose();
                ErrorMessageWindow = null;
            }
            if (loadingIndicator != null)
            {
                loadingIndicator.Dispose();
                loadingIndicator = null;
            }
            if (loadinWording != null)
            {
                loadinWording.Dispose();
                loadinWording = null;
            }
            if (nextButton != null)
            {
                nextButton.Dispose();
                nextButton = null;
            }
            if (setupStepView != null)
            {
                setupStepView.Dispose();
                setupStepView = null;
            }
            if (stepsList != null)
            {
                stepsList.Dispose();
                stepsList = null;
            }
            if (StepTitle != null)
            {
                StepTitle.Dispose();
                StepTitle = null;
            }
        }
    }
}
