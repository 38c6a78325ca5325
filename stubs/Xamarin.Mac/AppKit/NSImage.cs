// Stands in for Xamarin.Mac's AppKit drawing values: NSImage (keeps its bytes or its name), NSColor, NSFont,
// NSMutableParagraphStyle and the text attributes (NSStringAttributeKey, NSStringAttributes, NSStringDrawingOptions).
using System;
using System.IO;
using Foundation;

namespace AppKit
{
	public class NSImage : NSObject
	{
		public NSImage() { }

		public string Name { get; private set; }
		public byte[] Data { get; private set; }

		public static NSImage FromStream(Stream stream)
		{
			using (var copy = new MemoryStream())
			{
				stream.CopyTo(copy);
				return new NSImage { Data = copy.ToArray() };
			}
		}

		/// <summary>
		/// Any name gives an image here that holds only the name and no picture, unlike AppKit,
		/// which gives null when no image of that name is found.
		/// </summary>
		public static NSImage ImageNamed(string name) => new NSImage { Name = name };
	}

	public class NSColor : NSObject
	{
		NSColor(nfloat red, nfloat green, nfloat blue, nfloat alpha) { RedComponent = red; GreenComponent = green; BlueComponent = blue; AlphaComponent = alpha; }

		public nfloat RedComponent { get; }
		public nfloat GreenComponent { get; }
		public nfloat BlueComponent { get; }
		public nfloat AlphaComponent { get; }

		public static NSColor Black => new NSColor(0, 0, 0, 1);
		public static NSColor White => new NSColor(1, 1, 1, 1);
		public static NSColor Gray => new NSColor(0.5f, 0.5f, 0.5f, 1);
		public static NSColor Red => new NSColor(1, 0, 0, 1);
		public static NSColor Blue => new NSColor(0, 0, 1, 1);

		public static NSColor FromSrgb(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);
	}

	public class NSFont : NSObject
	{
		NSFont(string fontName, nfloat fontSize) { FontName = fontName; PointSize = fontSize; }

		public string FontName { get; }
		public nfloat PointSize { get; }

		public static NSFont FromFontName(string fontName, nfloat fontSize) => new NSFont(fontName, fontSize);
	}

	public class NSMutableParagraphStyle : NSObject
	{
		public NSTextAlignment Alignment { get; set; }
	}

	public static class NSStringAttributeKey
	{
		public static NSString Font { get; } = new NSString("NSFont");
		public static NSString ForegroundColor { get; } = new NSString("NSColor");
		public static NSString ParagraphStyle { get; } = new NSString("NSParagraphStyle");
	}

	public class NSStringAttributes
	{
		public NSDictionary Dictionary { get; } = new NSMutableDictionary();
		public NSColor ForegroundColor { get => Dictionary[NSStringAttributeKey.ForegroundColor] as NSColor; set => Dictionary[NSStringAttributeKey.ForegroundColor] = value; }
		public NSFont Font { get => Dictionary[NSStringAttributeKey.Font] as NSFont; set => Dictionary[NSStringAttributeKey.Font] = value; }
	}

	[Flags]
	public enum NSStringDrawingOptions
	{
		UsesLineFragmentOrigin = 1,
		UsesFontLeading = 2,
	}
}
