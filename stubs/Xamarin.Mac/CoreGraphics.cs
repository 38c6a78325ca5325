// Stands in for Xamarin.Mac's CoreGraphics geometry: CGRect, CGSize, CGPoint.
using System;

namespace CoreGraphics
{
	/// <summary>
	/// CGPoint and CGSize here have no == or != operators, unlike Xamarin.Mac's, so comparing them
	/// here needs Equals.
	/// </summary>
	public struct CGPoint
	{
		public CGPoint(nfloat x, nfloat y) { X = x; Y = y; }
		public CGPoint(double x, double y) : this((nfloat)x, (nfloat)y) { }
		public nfloat X { get; set; }
		public nfloat Y { get; set; }
	}

	public struct CGSize
	{
		public CGSize(nfloat width, nfloat height) { Width = width; Height = height; }
		public CGSize(double width, double height) : this((nfloat)width, (nfloat)height) { }
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }
	}

	public struct CGRect
	{
		public static readonly CGRect Empty = new CGRect();
		public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) { Location = new CGPoint(x, y); Size = new CGSize(width, height); }
		public CGRect(double x, double y, double width, double height) : this((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height) { }
		public CGRect(CGPoint location, CGSize size) { Location = location; Size = size; }
		public CGPoint Location { get; set; }
		public CGSize Size { get; set; }
		public nfloat X { get => Location.X; set => Location = new CGPoint(value, Y); }
		public nfloat Y { get => Location.Y; set => Location = new CGPoint(X, value); }
		public nfloat Width { get => Size.Width; set => Size = new CGSize(value, Height); }
		public nfloat Height { get => Size.Height; set => Size = new CGSize(Width, value); }
		public nfloat Left => X;
		public nfloat Top => Y;
		public nfloat Right => X + Width;
		public nfloat Bottom => Y + Height;
		public static bool operator ==(CGRect a, CGRect b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
		public static bool operator !=(CGRect a, CGRect b) => !(a == b);
		public override bool Equals(object obj) => obj is CGRect r && r == this;
		public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode();
	}
}
