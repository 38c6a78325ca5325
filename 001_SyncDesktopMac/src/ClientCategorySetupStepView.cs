/*
 * Registers a plain AppKit view under the name ClientCategorySetupStepView for nib loading; both
 * native constructors call the empty Initialize.
 */
namespace Sync.Desktop.Mac
{
	using System;
	
	using AppKit;
	using Foundation;
    
    using Resources;

    [Register ("ClientCategorySetupStepView")]
	public class ClientCategorySetupStepView : NSView
	{
		public ClientCategorySetupStepView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ClientCategorySetupStepView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
	}
}
