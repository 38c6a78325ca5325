/*
 * Gives the tray's status and error icons as AppKit images. Each getter converts the embedded
 * bitmap or icon resource through the ToNSImage extensions and disposes of that resource object
 * afterwards. Nothing is cached, so each property read builds and returns a new NSImage, and
 * callers that show the same icon often should keep their own reference.
 */
namespace Sync.Desktop.Mac {
	using System.Drawing;
	using AppKit;
	using Sync.Desktop.Mac.Utils;
	using Sync.Desktop.Resources;

	class TrayCommonResources {

		public static NSImage IcAutorizationError {
			get {
				// The error icons are bitmap resources, so they use the PNG-based Bitmap
				// conversion instead of GetNSImage.
				using (Bitmap bitmap = TrayResources.ic_autorization_error) {
					return bitmap.ToNSImage();
				}
			}
		}

		public static NSImage IcPresenceError {
			get {
				using (Bitmap bitmap = TrayResources.ic_presence_error) {
					return bitmap.ToNSImage();
				}
			}
		}

		public static NSImage IcGenericError {
			get {
				using (Bitmap bitmap = TrayResources.ic_generic_error) {
					return bitmap.ToNSImage();
				}
			}
		}

		public static NSImage InProcessIcon1 {
			get { return GetNSImage(TrayResources.InProcessIcon1); }
		}

		public static NSImage InProcessIcon2 {
			get { return GetNSImage(TrayResources.InProcessIcon2); }
		}

		public static NSImage InProcessIcon3 {
			get { return GetNSImage(TrayResources.InProcessIcon3); }
		}

		public static NSImage InProcessIcon4 {
			get { return GetNSImage(TrayResources.InProcessIcon4); }
		}

		public static NSImage SyncedIcon {
			get { return GetNSImage(TrayResources.SyncedIcon); }
		}

		public static NSImage PausedIcon {
			get { return GetNSImage(TrayResources.PausedIcon); }
		}

		public static NSImage OfflineIcon {
			get { return GetNSImage(TrayResources.OfflineIcon); }
		}

		public static NSImage DownloadIcon {
			get { return GetNSImage(TrayResources.DownloadIcon); }
		}

		public static NSImage UploadIcon {
			get { return GetNSImage(TrayResources.UploadIcon); }
		}

		/// <summary>
		/// The using block disposes of the Icon passed in once it has been converted, so callers
		/// must not use that object afterwards.
		/// </summary>
		static NSImage GetNSImage(Icon icon) {
			using (icon) {
				return icon.ToNSImage();
			}
		}
	}
}
