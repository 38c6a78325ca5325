/*
 * Converts a System.Drawing icon into an AppKit image by writing its icon data into memory,
 * rewinding, and reading it back.
 */
namespace Sync.Desktop.Mac.Utils {
	using System.Drawing;
	using System.IO;
	using AppKit;

	static class IconExtension {

		public static NSImage ToNSImage(this Icon icon) {
			using (Stream stream = new MemoryStream()) {
				icon.Save(stream);
				stream.Seek(0, SeekOrigin.Begin);
				return NSImage.FromStream(stream);
			}
		}
	}
}
