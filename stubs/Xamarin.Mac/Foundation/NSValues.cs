// Stands in for Xamarin.Mac's Foundation value classes: NSString, NSAttributedString, NSDictionary, NSNumber, NSDate,
// NSArray, NSIndexSet, NSError, NSNotification: plain managed values.
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using ObjCRuntime;

namespace Foundation
{
	public class NSString : NSObject
	{
		public static readonly NSString Empty = new NSString(string.Empty);
		readonly string value;
		public NSString(string value) { this.value = value; }
		/// <summary>
		/// Always gives null in this stub, unlike Xamarin.Mac, which reads the native string the
		/// handle points to.
		/// </summary>
		public static NSString FromHandle(IntPtr handle) => null;
		public static implicit operator string(NSString s) => s?.value;
		public override bool Equals(NSObject other) => other is NSString s && s.value == value;
		public override bool Equals(object obj) => obj is NSString s && s.value == value;
		public override int GetHashCode() => value?.GetHashCode() ?? 0;
		public override string ToString() => value;
	}

	public class NSAttributedString : NSObject
	{
		public NSAttributedString(string str) { Value = str; }
		public NSAttributedString(string str, NSDictionary attributes) : this(str) { Attributes = attributes; }
		public NSAttributedString(string str, NSStringAttributes attributes) : this(str) { Attributes = attributes?.Dictionary; }
		public string Value { get; }
		public NSDictionary Attributes { get; }

		// A plain text measure: 7 points a character, 17 points a line, wrapped at the width.
		public CGRect BoundingRectWithSize(CGSize size, NSStringDrawingOptions options)
		{
			// The options argument is ignored here, unlike AppKit, where the options decide how
			// lines are laid out. For example, 30 characters at width 100 measure 210 points, so
			// ceil(2.1) gives 3 lines and the result is a 100 by 51 rect.
			double width = (Value ?? string.Empty).Length * 7.0;
			double lines = size.Width > 0 ? Math.Max(1, Math.Ceiling(width / size.Width)) : 1;
			return new CGRect(0, 0, size.Width > 0 ? Math.Min(width, size.Width) : width, lines * 17);
		}

		public override string ToString() => Value;
	}

	public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
	{
		protected readonly Dictionary<NSObject, NSObject> items = new Dictionary<NSObject, NSObject>();
		public NSObject this[NSObject key] { get => items.TryGetValue(key, out var v) ? v : null; set => items[key] = value; }
		public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => items.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
	}

	public class NSMutableDictionary : NSDictionary
	{
		public void Add(NSObject key, NSObject value) => items[key] = value;
	}

	public class NSNumber : NSObject
	{
		readonly double value;
		public NSNumber(long value) { this.value = value; }
		public NSNumber(bool value) { this.value = value ? 1 : 0; }
		public static NSNumber FromBoolean(bool value) => new NSNumber(value);
		public static implicit operator NSNumber(int value) => new NSNumber(value);
		public long LongValue => (long)value;
		public override bool Equals(NSObject other) => other is NSNumber n && n.value == value;
		public override bool Equals(object obj) => obj is NSNumber n && n.value == value;
		public override int GetHashCode() => value.GetHashCode();
		public override string ToString() => value.ToString();
	}

	public class NSDate : NSObject
	{
		static readonly DateTime ReferenceDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		public NSDate(double secondsSinceReferenceDate) { SecondsSinceReferenceDate = secondsSinceReferenceDate; }
		public double SecondsSinceReferenceDate { get; }
		public static explicit operator DateTime(NSDate date) => ReferenceDate.AddSeconds(date.SecondsSinceReferenceDate);
		public static explicit operator NSDate(DateTime date)
		{
			if (date.Kind == DateTimeKind.Unspecified)
			{
				throw new ArgumentException("DateTime of unspecified kind");
			}
			return new NSDate((date.ToUniversalTime() - ReferenceDate).TotalSeconds);
		}
		public override bool Equals(NSObject other) => other is NSDate d && d.SecondsSinceReferenceDate == SecondsSinceReferenceDate;
		public override string ToString() => ((DateTime)this).ToString("u");
	}

	public class NSArray : NSObject
	{
		// No native arrays exist here: a handle holds no items.
		public static T[] ArrayFromHandle<T>(IntPtr handle) where T : class, INativeObject => new T[0];
	}

	public class NSIndexSet : NSObject
	{
	}

	public enum NSUrlError
	{
		Unknown = -1, Cancelled = -999, BadURL = -1000, TimedOut = -1001, UnsupportedURL = -1002, CannotFindHost = -1003,
		CannotConnectToHost = -1004, NetworkConnectionLost = -1005, DNSLookupFailed = -1006, HTTPTooManyRedirects = -1007,
		ResourceUnavailable = -1008, NotConnectedToInternet = -1009, BadServerResponse = -1011, CannotDecodeRawData = -1015,
		CannotDecodeContentData = -1016, CannotParseResponse = -1017, ClientCertificateRejected = -1205,
		CannotLoadFromNetwork = -2000,
	}

	public class NSError : NSObject
	{
		public NSError(NSString domain, nint code) { Domain = domain; Code = code; }
		public static NSString NSUrlErrorDomain => new NSString("NSURLErrorDomain");
		public static NSString CocoaErrorDomain => new NSString("NSCocoaErrorDomain");
		public string Domain { get; }
		public nint Code { get; }
		public override string ToString() => $"{Domain} error {Code}";
	}

	public class NSNotification : NSObject
	{
		public NSNotification() { }
		public NSNotification(string name, NSObject obj) { Name = name; Object = obj; }
		public string Name { get; }
		public NSObject Object { get; }
	}
}
