/*
 * Setup-wizard step where the user picks whether this computer is a corporate or a personal
 * device. The chosen category starts as Corporate, follows the corporate radio button through
 * toggleDeviceCategorySelection, and Next passes it to Configuration.SetClientCategory on a
 * background task, rethrowing any fault on the UI synchronization context. AwakeFromNib fills the
 * two description texts, prepares a red, centered registration-failure label and subscribes to the
 * service's ClientRegistrationFailed event, which reveals that label. Dispose removes the
 * subscription.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Common.UI;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Mac
{
    public partial class ClientCategorySetupStepViewController : NSViewController, ISetupStepViewController
    {
        private readonly IDesktopApplicationService desktopApplicationService;
        /// <summary>
        /// Set to Corporate by Initialize in every constructor, matching the default category.
        /// </summary>
        private ClientCategory clientCategory;

        public ClientCategorySetupStepViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ClientCategorySetupStepViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public ClientCategorySetupStepViewController(IDesktopApplicationService desktopApplicationService) : base("ClientCategorySetupStepView", NSBundle.MainBundle)
        {
            Guard.NotNull(desktopApplicationService, "desktopApplicationService");
            this.desktopApplicationService = desktopApplicationService;
            this.Initialize();
        }

        public string StepTitle => "Device type selection";

        public NSView SetupStepView => View;

        public bool IsFinalStep => false;

        public SetupStep Step => SetupStep.ClientCategory;

        /// <summary>
        /// Must be set before Next is called, since Next dereferences it.
        /// </summary>
        public WelcomeTourConfiguration Configuration { get; set; }

        public ClientCategorySetupStepView View => (ClientCategorySetupStepView)base.View;

        public event EventHandler<NextEnabledChangedEventArgs> NextEnabledChanged;

        public void Next()
        {
            // Required because the continuation below is scheduled on the synchronization context
            // captured here.
            UIThreadHelper.EnsureRunningOnUIThread();
            Task.Factory.StartOnAnotherThread(() => this.Configuration.SetClientCategory(this.clientCategory))
                .ContinueWith(task =>
                {
                    // Rethrowing inside a posted callback makes the failure surface on the UI loop
                    // instead of staying unobserved in the task.
                    if (task.Status == TaskStatus.Faulted)
                    {
                        SynchronizationContext.Current.Post(s => { throw task.Exception.GetBaseException(); }, null);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            this.desktopApplicationService.ClientRegistrationFailed += this.OnClientRegistrationFailed;
            this.corporateDeviceDescription.StringValue =
                $"Select this option if this computer is your primary work device.  Depending on Admin policies, files in your local Desktop, Documents, Pictures, Videos, Downloads, Music and {CommonResources.SyncFolderName} folders may be backed up in real time.";
            this.personalDeviceDescription.StringValue =
                $"Select this option if this computer is your personal device which you occasionally use for work.  You will be able to sync files from your {CommonResources.SyncFolderName} folder to this computer.  However, your personal files in folders such as Desktop, Documents, Pictures, Videos, Downloads, and Music will NOT be backed up and synced across this device.  ";
            var attributes = new NSMutableDictionary
            {
                {NSStringAttributeKey.ForegroundColor, NSColor.Red}
            };
            var errorMessage = new NSAttributedString("Client registration failed, please try again", attributes);
            this.registrationFailedLabel.AttributedStringValue = errorMessage;
            this.registrationFailedLabel.Alignment = NSTextAlignment.Center;
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches the handler so the service no longer calls into this controller after
            // disposal.
            this.desktopApplicationService.ClientRegistrationFailed -= this.OnClientRegistrationFailed;
            base.Dispose(disposing);
        }

        private void Initialize()
        {
            this.clientCategory = ClientCategory.Corporate;
        }

        private void OnClientRegistrationFailed(object sender, EventArgs e)
        {
            // The event may be raised off the UI thread, so the label change is marshalled to it.
            UIThreadHelper.ExecuteOnUIThread(() => { this.registrationFailedLabel.Hidden = false; });
        }

        partial void toggleDeviceCategorySelection(NSButton sender)
        {
            // Only the corporate button's state is read; any state other than On selects Personal.
            this.clientCategory = (this.corporateDeviceRadioButton.State) == NSCellStateValue.On
                ? ClientCategory.Corporate
                : ClientCategory.Personal;
        }
    }
}
