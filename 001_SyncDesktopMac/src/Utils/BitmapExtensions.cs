/*
 * Converts a System.Drawing bitmap into an AppKit image by encoding it as PNG into memory,
 * rewinding, and reading it back.
 */
namespace Sync.Desktop.Mac.Utils {
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using AppKit;

	static class BitmapExtensions {

		public static NSImage ToNSImage(this Bitmap bitmap) {
			using (Stream stream = new MemoryStream()) {
				bitmap.Save(stream, ImageFormat.Png);
				stream.Seek(0, SeekOrigin.Begin);
				return NSImage.FromStream(stream);
			}
		}
	}
}
