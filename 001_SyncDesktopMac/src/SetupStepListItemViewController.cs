/*
 * View controller for one entry in the setup step list, loaded from the SetupStepListItemView nib.
 * SetEnabled shows the step as active or inactive by recoloring its title and swapping two images.
 */
using System;
using Foundation;
using AppKit;

namespace Sync.Desktop.Mac
{
    [Register ("SetupStepListItemViewController")]
    public partial class SetupStepListItemViewController : NSViewController {
        /// <summary>
        /// Set only by the string constructor; the nib-based constructors leave it unassigned.
        /// </summary>
        private readonly string title;

        public SetupStepListItemViewController (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public SetupStepListItemViewController (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        public SetupStepListItemViewController (string title) : base ("SetupStepListItemView", NSBundle.MainBundle)
        {
            this.title = title;
            Initialize ();
        }

        public new SetupStepListItemView View
        {
            get { return (SetupStepListItemView)base.View; }
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }

        /// <summary>
        /// The two images are toggled in opposite directions, so exactly one of activeImage and
        /// passiveImage is visible after each call.
        /// </summary>
        public void SetEnabled(bool isEnabled)
        {
            stepTitle.AttributedStringValue = GetAttributedStringState(isEnabled);
            activeImage.Hidden = !isEnabled;
            passiveImage.Hidden = isEnabled;
        }

        /// <summary>
        /// Rebuilt on every call from the stored title. Enabled steps are drawn black and disabled
        /// ones gray.
        /// </summary>
        private NSAttributedString GetAttributedStringState(bool isEnabled)
        {
            var attributes = new NSMutableDictionary ();
            attributes.Add(NSStringAttributeKey.ForegroundColor, isEnabled ? NSColor.Black : NSColor.Gray);

            return new NSAttributedString (title, attributes);
        }

        private void Initialize ()
        {
        }
    }
}
