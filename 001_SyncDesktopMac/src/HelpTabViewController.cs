using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using NLog;
using Sync.Desktop.Common.UI;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.Diagnostics;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Resources;
using Sync.Desktop.Common.UI.Dialogs;
using Sync.Desktop.Mac.Base;

namespace Sync.Desktop.Mac
{
	public partial class HelpTabViewController : TabItemViewController 
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IDialogManager dialogManager;        
        private readonly IApplicationService applicationService;
        private readonly IHealthReportingService healthReportingService;
        /// <summary>
        /// Parsed from a resource string when the controller is constructed; bool.Parse throws
        /// FormatException for anything other than "true" or "false" in any letter case.
        /// </summary>
        private readonly bool canSendFeedBack = !bool.Parse(TrayResources.HideFeedbackButton);
        private readonly ISyncIssuesLogger syncIssuesLogger;        

		/// <summary>
		/// Loads the "HelpTabView" nib from the main bundle, and passes each dependency to
		/// Guard.NotNull before storing it.
		/// </summary>
		public HelpTabViewController(IDialogManager dialogManager, IApplicationService applicationService,
            IHealthReportingService healthReportingService, ISyncIssuesLogger syncIssuesLogger) : base("HelpTabView", NSBundle.MainBundle)
		{
            Guard.NotNull(applicationService, "applicationService");
            Guard.NotNull(dialogManager, "dialogManager");
            Guard.NotNull(healthReportingService, "healthReportingService");
            Guard.NotNull(syncIssuesLogger, "syncIssuesLogger");

            Initialize();
            
            this.dialogManager = dialogManager;
            this.applicationService = applicationService;
            this.healthReportingService = healthReportingService;
            this.syncIssuesLogger = syncIssuesLogger;
		}

		public new HelpTabView View 
        {
			get { return (HelpTabView)base.View; }
		}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            copyRightLabel.StringValue = CommonResources.CopyrightNotice;
            versionInfoLabel.StringValue = GetVersionToDisplay();

            // The feedback button is hidden when the resource turns feedback off.
            sendFeedBackButton.Hidden = !canSendFeedBack;

            // Each title is a blue attributed string, so the buttons look like links.
            sendDiagnosticReportButton.AttributedTitle =  GetAttributedStringForLink("Send diagnostic report");
            sendDiagnosticReportButton.ToolTip = "Hold Alt key to create report without sending";
            sendFeedBackButton.AttributedTitle = GetAttributedStringForLink("Send feedback");
            endUserLicenceAgreementButton.AttributedTitle = GetAttributedStringForLink("End-user licence agreement");
            openSourceNoticeButton.AttributedTitle = GetAttributedStringForLink("Open source notice");
            privacyPolicyButton.AttributedTitle = GetAttributedStringForLink("Privacy policy");
            helpButton.AttributedTitle = GetAttributedStringForLink("Help");
            showSyncIssuesButton.AttributedTitle = GetAttributedStringForLink("Show sync issues");
        }        

        #region Actions

        partial void endUserLicenceAgreementButtonClicked(NSButton sender)
        {
            VerifyConfigured();
            TryInvoke(() => BrowseUri(applicationService.GetWebCommandUrl(WebCommand.EndUserLicenseAgreement)),
                "Cannot show end-user agreement");
        }

        partial void helpButtonClicked(NSButton sender)
        {
            VerifyConfigured();
            TryInvoke(() => BrowseUri(applicationService.GetWebCommandUrl(WebCommand.Help)),
                "Can not open help page");
        }

        partial void openSourceNoticeButtonClicked(NSButton sender)
        {
            VerifyConfigured();
            TryInvoke(() => BrowseUri(applicationService.GetWebCommandUrl(WebCommand.OpenSourceNotice)),
                "Can not open source notice page");
        }

        partial void privacyPolicyButtonClicked(NSButton sender)
        {
            VerifyConfigured();
            TryInvoke(() => BrowseUri(applicationService.GetWebCommandUrl(WebCommand.PrivacyPolicy)),
                "Can not open privacy policy page");
        }

        partial void sendDiagnosticReportButtonClicked(NSButton sender)
        {
            VerifyConfigured();
            // Holding Alt while clicking builds the report without sending it. In both branches
            // the task is not awaited, and only a faulted task is handled, by logging its
            // exception with no dialog.
            if ((NSEvent.CurrentModifierFlags & NSEventModifierMask.AlternateKeyMask) != 0)
            {
                healthReportingService.CreateDiagnosticReportAsync(DiagnosticReportRequestOriginator.User, CancellationToken.None)
                    .ContinueWith(x => Logger.Error(x.Exception, "Create diagnostic report failed"),
                        TaskContinuationOptions.OnlyOnFaulted);
                return;
            }

            healthReportingService.SendDiagnosticReportAsync(DiagnosticReportRequestOriginator.User, CancellationToken.None)
                .ContinueWith(x => Logger.Error(x.Exception, "Send diagnostic report failed"),
                    TaskContinuationOptions.OnlyOnFaulted);
        }

        partial void sendFeedBackButtonClicked(NSButton sender)
        {
            VerifyConfigured();
            // Runs inside an autorelease pool so native objects autoreleased during the call are
            // drained when the block ends.
            using (new NSAutoreleasePool())
            {
                try
                {
                    // Unlike TryInvoke, a failure here is only logged and no error dialog is
                    // shown.
                    BrowseUri(applicationService.GetShowFeedbackFormUrl());
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error in OpenFeedback method.");
                }
            }
        }

        partial void showSyncIssues(NSObject sender)
        {
            VerifyConfigured();
            TryInvoke(() =>
            {
                // Passing null leaves the choice of file location to the logger; the returned path
                // is then opened with the default handler.
                var reportPath = syncIssuesLogger.SaveCurrentIssuesReportToFile(null);
                BrowsePath(reportPath);
            }, "Failed to display current sync issues");
        }

        #endregion

        #region Private methods
        
        /// <summary>
        /// Verify all required members where set and throws InvalidOperationException otherwise.
        /// </summary>
        private void VerifyConfigured() 
        {
            if (dialogManager == null) 
            {
                throw new InvalidOperationException("Dialog Manager is not set");
            }
            if (applicationService == null) 
            {
                throw new InvalidOperationException("Application sevice instance was not set.");
            }
            if (healthReportingService == null) 
            {
                throw new InvalidOperationException("Health Reporting Service instance was not set.");
            }
            if (syncIssuesLogger == null)
            {
                throw new InvalidOperationException("Sync Issues Logging Service was not set.");
            }

        }

        /// <summary>
        /// Runs the action, and on any exception logs it and shows an error dialog with the same
        /// message and only an OK button, so the exception never reaches the caller.
        /// </summary>
        private void TryInvoke(Action action, string errorMessage) 
        {
            try 
            {
                action();
            } 
            catch (Exception ex) 
            {
                Logger.Error(ex, errorMessage);
                dialogManager.ShowDialog(errorMessage, DialogType.Error, null, ButtonTypes.Ok, ButtonTypes.Ok, ButtonTypes.Ok);
            }
        }

        /// <summary>
        /// Starts /usr/bin/open with the absolute URI in double quotes. The using block disposes
        /// the Process object at once without waiting for open to finish.
        /// </summary>
        private void BrowseUri(Uri uri)
        {
            using (Process.Start ("/usr/bin/open", "\"" + uri.AbsoluteUri + "\""))
            {
            }
        }

        /// <summary>
        /// Same as BrowseUri, but for a file system path, which is quoted as given.
        /// </summary>
        private void BrowsePath(string path) 
        {
            using (Process.Start ("/usr/bin/open", "\"" + path + "\""))
            {
            }
        }

        private NSAttributedString GetAttributedStringForLink(string value) {
            var attributes = new NSMutableDictionary();
            attributes.Add(NSStringAttributeKey.ForegroundColor, NSColor.Blue);
            return new NSAttributedString(value, attributes);
        }

        /// <summary>
        /// Produces "&lt;application display name&gt; version
        /// &lt;VersionWithBuildConfiguration&gt;".
        /// </summary>
        private string GetVersionToDisplay()
        {
            return string.Format("{0} version {1}", CommonResources.ApplicationDisplayName, applicationService.VersionWithBuildConfiguration);
        }

        private void Initialize()
        {
        }
        
        #endregion
	}
}
