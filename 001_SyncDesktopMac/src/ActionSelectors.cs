/*
 * Maps the Command-key shortcuts for copy, cut, paste, undo and select all to the Cocoa action
 * selector names that the application sends when these keys are pressed.
 */
namespace Sync.Desktop.Mac {
	using System.Collections.Generic;
	using AppKit;

	public static class ActionSelectors {

		static Dictionary<string, string> keysToSelectorName = new Dictionary<string, string> {
			{ "c", "copy:" },
			{ "x", "cut:" },
			{ "v", "paste:" },
			{ "z", "undo:" },
			{ "a", "selectAll:" }
		};

		/// <summary>
		/// The typed characters are tried first and the unmodified key characters second, so a
		/// match on either one is enough. Lookups are exact and case-sensitive, so only lowercase
		/// keys match, and on no match the selector is null.
		/// </summary>
		public static bool TryGetCopyPasteSelector(NSEvent theEvent, out string selector) {
			if (keysToSelectorName.ContainsKey(theEvent.Characters)) {
				selector = keysToSelectorName[theEvent.Characters];
				return true;
			}

			if (keysToSelectorName.ContainsKey(theEvent.CharactersIgnoringModifiers)) {
				selector = keysToSelectorName[theEvent.CharactersIgnoringModifiers];
				return true;
			}

			selector = null;
			return false;
		}
	}
}
