/*
 * Builds the text attributes for the login window's labels. Every style starts as white, centred
 * text. The loading label uses only that base, while the error message and help text add Helvetica
 * at 20 and 14 points.
 */
namespace Sync.Desktop.Mac {
	using AppKit;
	using Foundation;

	public static class LoginViewStylingHelper {
		public static NSMutableDictionary GetLoadingTextAttributes() {
			var loadingTextAttributes = GetWhiteCenteredTextAttributes();

			return loadingTextAttributes;
		}

		/// <summary>
		/// The font is added only when FromFontName finds Helvetica. Without it the dictionary
		/// carries just colour and alignment, and the text falls back to the default font.
		/// </summary>
		public static NSMutableDictionary GetLoginErrorTextAttributes() {
			var loadingTextAttributes = GetWhiteCenteredTextAttributes();

			var helveticaFont = NSFont.FromFontName("Helvetica", 20);
			if (helveticaFont != null) {
				loadingTextAttributes.Add(NSStringAttributeKey.Font, helveticaFont);
			}

			return loadingTextAttributes;
		}

		public static NSMutableDictionary GetLoginErrorHelpTextAttributes() {
			var loadingTextAttributes = GetWhiteCenteredTextAttributes();

			var helveticaFont = NSFont.FromFontName("Helvetica", 14);
			if (helveticaFont != null) {
				loadingTextAttributes.Add(NSStringAttributeKey.Font, helveticaFont);
			}

			return loadingTextAttributes;
		}

		/// <summary>
		/// Each call builds a new mutable dictionary, so adding a font to one style never changes
		/// the attributes that another caller holds.
		/// </summary>
		static NSMutableDictionary GetWhiteCenteredTextAttributes() {
			var centeredParagraphStyle = new NSMutableParagraphStyle {
				Alignment = NSTextAlignment.Center
			};

			var loadingTextAttributes = new NSMutableDictionary();
			loadingTextAttributes.Add(NSStringAttributeKey.ForegroundColor, NSColor.White);
			loadingTextAttributes.Add(NSStringAttributeKey.ParagraphStyle, centeredParagraphStyle);

			return loadingTextAttributes;
		}
	}
}
