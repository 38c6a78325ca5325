/*
 * Edits the upload and download speed limits, shown to the user in Kb/s. AwakeFromNib reads the
 * stored limits through the adapter, sets each checkbox and field from them, and validates both
 * directions. Each text edit or checkbox toggle re-validates one direction, which sets that
 * direction's warning string and can-save flag, and UpdateLimitsWarning then shows the two
 * warnings together in one box. CanSave combines both flags, and SaveChanges writes limits back
 * through the adapter only when they differ from the last loaded or saved values.
 */
using System;
using AppKit;
using Foundation;
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Desktop.Common.UI;
using Sync.Desktop.Common.UI.ClientConfigurationAdapter;

namespace Sync.Desktop.Mac
{
    public partial class BandWidthTabViewController : NSViewController
    {
        /// <summary>
        /// Each warning format's {0} is filled with "upload" or "download" by ValidateInput.
        /// </summary>
        private const string ZeroSpeedWarningFormat = "0 Kb/s is not a valid {0} speed limit. Select a higher limit";

        /// <summary>
        /// Only this warning leaves saving allowed; it is advisory for limits from 1 to 124 Kb/s.
        /// </summary>
        private const string SmallSpeedWarningFormat =
            "The selected {0} speed limits may cause your files to sync slowly. Consider setting the limit to 125 Kb/s or higher.";

        private const string DefaultWarningFormat = "Please, enter a valid number for {0} speed limits";

        /// <summary>
        /// Shown, disabled, in a field whose stored limit is 0, so turning the checkbox on starts
        /// from a valid value.
        /// </summary>
        private const string DefaultUploadSpeedLimitKbps = "200";

        private const string DefaultDownloadSpeedLimitKbps = "300";

        private readonly IClientConfigurationAdapter clientConfigurationAdapter;

        /// <summary>
        /// Baseline for SaveChanges' change check; replaced after each write so a second identical
        /// save writes nothing.
        /// </summary>
        private SpeedLimits originalSpeedLimits;
        /// <summary>
        /// An empty string means no warning for that direction; UpdateLimitsWarning joins the two.
        /// </summary>
        private string uploadLimitWarning = string.Empty;
        private string downloadLimitWarning = string.Empty;
        /// <summary>
        /// Both flags start true and are set again by every ValidateInput call or checkbox toggle.
        /// </summary>
        private bool canSaveUploadLimit = true;
        private bool canSaveDownloadLimit = true;

        #region Constructors

        public BandWidthTabViewController(IClientConfigurationAdapter clientConfigurationAdapter) : base("BandWidthTabView", NSBundle.MainBundle)
        {
            Guard.NotNull(clientConfigurationAdapter, "clientConfigurationAdapter");
            this.Initialize();
            this.clientConfigurationAdapter = clientConfigurationAdapter;
        }

        #endregion

        public BandWidthTabView View => (BandWidthTabView)base.View;

        /// <summary>
        /// A direction whose checkbox is off has its flag forced true by the toggle handlers, so
        /// only enabled fields can block saving.
        /// </summary>
        public bool CanSave => this.canSaveUploadLimit && this.canSaveDownloadLimit;

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // A stored limit of 0 means that direction has no limit, so its checkbox starts off
            // and its field disabled.
            this.originalSpeedLimits = this.clientConfigurationAdapter.GetSpeedLimits();
            this.limitDownloadRadio.State = this.originalSpeedLimits.DownloadLimit != 0 ? NSCellStateValue.On : NSCellStateValue.Off;
            this.limitUploadRadio.State = this.originalSpeedLimits.UploadLimit != 0 ? NSCellStateValue.On : NSCellStateValue.Off;
            this.downloadRateValue.Enabled = this.limitDownloadRadio.State == NSCellStateValue.On;
            this.uploadRateValue.Enabled = this.limitUploadRadio.State == NSCellStateValue.On;
            
            // Example: a stored download limit of 0 gives checkbox off and field text "300"; a
            // nonzero limit shows its ConvertToKbps value instead.
            var downloadLimit = this.limitDownloadRadio.State != NSCellStateValue.Off ?
                SpeedLimitsConvertor.ConvertToKbps(this.originalSpeedLimits.DownloadLimit).ToString() : DefaultDownloadSpeedLimitKbps;
            this.downloadRateValue.StringValue = downloadLimit;
            // Validation runs even for a disabled field; the defaults are 125 or more, so they
            // raise no warning, but a small stored limit shows the slow-sync warning at once.
            this.ValidateInput(downloadLimit, false);

            var uploadLimit = this.limitUploadRadio.State != NSCellStateValue.Off ?
                SpeedLimitsConvertor.ConvertToKbps(this.originalSpeedLimits.UploadLimit).ToString() : DefaultUploadSpeedLimitKbps;
            this.uploadRateValue.StringValue = uploadLimit;
            this.ValidateInput(uploadLimit, true);

            // Runs once, after both directions are validated, so the box reflects both.
            this.UpdateLimitsWarning();
        }

        [Export("controlTextDidChange:")]
        public virtual void SpeedLimitsChanged(NSNotification notification)
        {
            var sender = (NSTextField)notification.Object;
            var newValue = sender.StringValue;
            // Any text field other than the upload field is treated as the download field.
            var isUploadLimit = sender == this.uploadRateValue;
            this.ValidateInput(newValue, isUploadLimit);
            this.UpdateLimitsWarning();
        }

        public void SaveChanges()
        {
            // Convert.ToInt32 throws on non-numeric text; while a checkbox is on, such text in its
            // field leaves CanSave false. A checkbox that is off saves 0.
            var uploadLimit = this.limitUploadRadio.State == NSCellStateValue.On ? Convert.ToInt32(this.uploadRateValue.StringValue) : 0;
            var downloadLimit = this.limitDownloadRadio.State == NSCellStateValue.On ? Convert.ToInt32(this.downloadRateValue.StringValue) : 0;

            // The comparison is made in Kb/s. Example: stored value converts to 300 and field
            // reads 300, so nothing is written for that direction.
            var originalDownloadLimit = SpeedLimitsConvertor.ConvertToKbps(this.originalSpeedLimits.DownloadLimit);
            var originalUploadLimit = SpeedLimitsConvertor.ConvertToKbps(this.originalSpeedLimits.UploadLimit);
            if (originalDownloadLimit != downloadLimit || originalUploadLimit != uploadLimit)
            {
                // The SpeedLimits constructor takes upload first, then download.
                var speedLimits = new SpeedLimits(
                    SpeedLimitsConvertor.ConvertToBps(uploadLimit),
                    SpeedLimitsConvertor.ConvertToBps(downloadLimit));
                this.clientConfigurationAdapter.SetSpeedLimits(speedLimits);
                this.originalSpeedLimits = speedLimits;
            }
        }

        #region Private Methods

        private void Initialize()
        {
        }

        private void ValidateInput(string newValue, bool isUploadLimit)
        {
            var limitScope = isUploadLimit ? "upload" : "download";
            var decimalValue = 0;
            // Empty text passes this test with decimalValue left at 0, so it gets the zero-limit
            // warning; non-numeric text, or a number out of int range, fails TryParse and gets the
            // generic warning.
            if ((String.IsNullOrEmpty(newValue) || int.TryParse(newValue, out decimalValue)) == false)
            {
                //invalid setting - not a decimal
                this.SetLimitWarningMessage(isUploadLimit, string.Format(DefaultWarningFormat, limitScope));
                this.SetCanSaveLimitValue(isUploadLimit, false);
            }
            else
            {
                // Worked cases: "0" or "" blocks saving; "50" warns but allows saving; "-5" blocks
                // saving with the generic warning; "500" clears the warning.
                if (decimalValue == 0)
                {
                    //invalid setting - 0 u/d limit
                    this.SetLimitWarningMessage(isUploadLimit, string.Format(ZeroSpeedWarningFormat, limitScope));
                    this.SetCanSaveLimitValue(isUploadLimit, false);
                }
                else if (decimalValue > 0 && decimalValue < 125)
                {
                    //reaching < 125 u/d limit
                    this.SetLimitWarningMessage(isUploadLimit, string.Format(SmallSpeedWarningFormat, limitScope));
                    this.SetCanSaveLimitValue(isUploadLimit, true);
                }
                else if (decimalValue < 0 || SpeedLimitsConvertor.ConvertToBps(decimalValue) < 0)
                {
                    //negative value received
                    this.SetLimitWarningMessage(isUploadLimit, string.Format(DefaultWarningFormat, limitScope));
                    this.SetCanSaveLimitValue(isUploadLimit, false);
                }
                else
                {
                    //nice u/d limit
                    this.SetLimitWarningMessage(isUploadLimit, string.Empty);
                    this.SetCanSaveLimitValue(isUploadLimit, true);
                }
            }
        }

        /// <summary>
        /// A true isUpdateLimit selects the upload direction; SetCanSaveLimitValue uses the same
        /// convention.
        /// </summary>
        private void SetLimitWarningMessage(bool isUpdateLimit, string value)
        {
            if (isUpdateLimit)
            {
                this.uploadLimitWarning = value;
            }
            else
            {
                this.downloadLimitWarning = value;
            }
        }

        private void SetCanSaveLimitValue(bool isUpdateLimit, bool value)
        {
            if (isUpdateLimit)
            {
                this.canSaveUploadLimit = value;
            }
            else
            {
                this.canSaveDownloadLimit = value;
            }
        }

        /// <summary>
        /// The newline is added only when an upload warning exists, so a lone download warning has
        /// no leading blank line, and both together appear upload first on two lines.
        /// </summary>
        private void UpdateLimitsWarning()
        {
            var warningMessage = this.uploadLimitWarning;
            if (!string.IsNullOrEmpty(warningMessage))
            {
                warningMessage += "\n";
            }
            warningMessage += this.downloadLimitWarning;

            // The box is hidden only when both warnings are empty.
            if (string.IsNullOrEmpty(warningMessage))
            {
                this.limitsValidationWarningBox.Hidden = true;
            }
            else
            {
                this.limitsValidationWarning.AttributedStringValue = this.GetAttributedStringForWarningMessage(warningMessage);
                this.limitsValidationWarningBox.Hidden = false;
            }
        }

        private NSAttributedString GetAttributedStringForWarningMessage(string value)
        {
            // Opaque mid-gray text in sRGB.
            var warningTextColor = NSColor.FromSrgb((nfloat)0.6, (nfloat)0.6, (nfloat)0.6, 1);
            var attributes = new NSMutableDictionary
            {
                {NSStringAttributeKey.ForegroundColor, warningTextColor}
            };
           
            return new NSAttributedString(value, attributes);
        }

        #endregion
        
        #region Event handlers

        /// <summary>
        /// Turning the checkbox off clears this direction's warning and allows saving, because
        /// SaveChanges then ignores the field and stores 0. Turning it on re-validates whatever
        /// text the field still holds.
        /// </summary>
        partial void toggleDownloadRateLimits(NSObject sender)
        {
            this.downloadRateValue.Enabled = this.limitDownloadRadio.State == NSCellStateValue.On;
            if (this.limitDownloadRadio.State != NSCellStateValue.On)
            {
                this.downloadLimitWarning = string.Empty;
                this.canSaveDownloadLimit = true;
            }
            else
            {
                this.ValidateInput(this.downloadRateValue.StringValue, false);
            }
            this.UpdateLimitsWarning();
        }

        /// <summary>
        /// Mirrors the download toggle for the upload checkbox and field.
        /// </summary>
        partial void toggleUploadRateLimits(NSButton sender)
        {
            this.uploadRateValue.Enabled = this.limitUploadRadio.State == NSCellStateValue.On;
            if (this.limitUploadRadio.State != NSCellStateValue.On)
            {
                this.uploadLimitWarning = string.Empty;
                this.canSaveUploadLimit = true;
            }
            else
            {
                this.ValidateInput(this.uploadRateValue.StringValue, true);
            }
            this.UpdateLimitsWarning();
        }
        
        #endregion
    }
}
