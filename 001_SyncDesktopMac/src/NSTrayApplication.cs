/*
 * Application subclass that catches Command-key shortcuts before normal event dispatch. It sends
 * them as copy, cut, paste, undo, select all or redo actions to the responder chain, so these
 * edits work even without menu items that supply them.
 */
namespace Sync.Desktop.Mac {
	using System;
	using AppKit;
	using Foundation;
	using NLog;
	using ObjCRuntime;

	[Register("NSTrayApplication")]
	public class NSTrayApplication : NSApplication {

		static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public NSTrayApplication(NSCoder coder) : base(coder) {
		}

		protected internal NSTrayApplication(IntPtr handle) : base(handle) {
		}

		protected NSTrayApplication(NSObjectFlag t) : base(t) {
		}

		public override void SendEvent(NSEvent theEvent) {
			if (theEvent.Type == NSEventType.KeyDown) {
				// Only device-independent flags are kept, and Caps Lock is removed. For example,
				// Command+C with Caps Lock on reduces to CommandKeyMask alone and still maps to
				// copy:.
				var modifierFlags = theEvent.ModifierFlags & NSEventModifierMask.DeviceIndependentModifierFlagsMask & ~NSEventModifierMask.AlphaShiftKeyMask;

				if (modifierFlags == NSEventModifierMask.CommandKeyMask) {
					string selector = null;
					if (ActionSelectors.TryGetCopyPasteSelector(theEvent, out selector)) {
						// A null target sends the action along the responder chain. When no
						// responder handles it, the failure is logged and the event falls through
						// to base.SendEvent.
						if (SendAction(new Selector(selector), null, this)) {
							return;
						}
						Logger.Info("Failed to send " + selector + " command");
					}
				} else if (modifierFlags == (NSEventModifierMask.CommandKeyMask | NSEventModifierMask.ShiftKeyMask)) {
					// Redo is matched on an uppercase Z because Shift is held. Both character
					// forms are checked, as for the other shortcuts.
					if (theEvent.CharactersIgnoringModifiers.Equals("Z", StringComparison.InvariantCulture)
						|| theEvent.Characters.Equals("Z", StringComparison.InvariantCulture)) {
						if (SendAction(new Selector("redo:"), null, this)) {
							return;
						}
						Logger.Info("Failed to send redo: command");
					}
				}
			}

			base.SendEvent(theEvent);
		}
	}
}
