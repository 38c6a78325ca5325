// Stands in for Xamarin.Mac's Foundation URL classes: NSUrl (with the resource values the code reads from the
// local file system), NSUrlRequest, NSUrlResponse, NSHttpUrlResponse, and the cookie store the web view shares.
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace Foundation
{
	public class NSUrl : NSObject
	{
		public static readonly NSString VolumeURLKey = new NSString("NSURLVolumeURLKey");
		public static readonly NSString VolumeIsRemovableKey = new NSString("NSURLVolumeIsRemovableKey");
		public static readonly NSString VolumeIsLocalKey = new NSString("NSURLVolumeIsLocalKey");
		public static readonly NSString VolumeCreationDateKey = new NSString("NSURLVolumeCreationDateKey");
		public static readonly NSString ContentModificationDateKey = new NSString("NSURLContentModificationDateKey");
		public static readonly NSString VolumeAvailableCapacityKey = new NSString("NSURLVolumeAvailableCapacityKey");

		readonly Uri uri;

		public NSUrl(string urlString) { uri = new Uri(urlString); }

		public NSUrl(string path, bool isDir)
		{
			path = System.IO.Path.GetFullPath(path);
			if (isDir && !path.EndsWith("/"))
			{
				path += "/";
			}
			uri = new UriBuilder { Scheme = Uri.UriSchemeFile, Host = string.Empty, Path = path }.Uri;
		}

		public static NSUrl FromString(string s)
		{
			return Uri.TryCreate(s, UriKind.Absolute, out var u) ? new NSUrl(u.AbsoluteUri) : null;
		}

		public string AbsoluteString => uri.AbsoluteUri;

		public string Path
		{
			get
			{
				if (!uri.IsFile)
				{
					return uri.AbsolutePath;
				}
				var path = uri.LocalPath.TrimEnd('/');
				return path.Length == 0 ? "/" : path;
			}
		}

		// The resource values of a local path, as the host's file system reports them.
		public bool TryGetResource(NSString key, out NSObject value)
		{
			value = null;
			var path = Path;
			if (!Directory.Exists(path) && !File.Exists(path))
			{
				return false;
			}
			// The mount that holds the path: the longest mount point that the path is or lies under (from /proc/mounts:
			// Mono's DriveInfo lists only the mounts of a device file, and a DriveInfo of any path is "/").
			var mount = File.ReadAllLines("/proc/mounts").Select(line => line.Split(' ')[1])
				.Where(m => path == m || path.StartsWith(m.TrimEnd('/') + "/")).OrderByDescending(m => m.Length).First();
			switch ((string)key)
			{
				case "NSURLVolumeURLKey": value = new NSUrl(mount, true); break;
				case "NSURLVolumeIsRemovableKey": value = NSNumber.FromBoolean(false); break;
				case "NSURLVolumeIsLocalKey": value = NSNumber.FromBoolean(true); break;
				case "NSURLVolumeCreationDateKey": value = (NSDate)Directory.GetCreationTimeUtc(mount); break;
				case "NSURLContentModificationDateKey": value = (NSDate)(Directory.Exists(path) ? Directory.GetLastWriteTimeUtc(path) : File.GetLastWriteTimeUtc(path)); break;
				case "NSURLVolumeAvailableCapacityKey": value = new NSNumber(new Mono.Unix.UnixDriveInfo(mount).AvailableFreeSpace); break;
				default: return false;
			}
			return true;
		}

		public override bool Equals(NSObject other) => other is NSUrl u && u.uri == uri;
		public override bool Equals(object obj) => obj is NSUrl u && u.uri == uri;
		public override int GetHashCode() => uri.GetHashCode();
		public override string ToString() => uri.AbsoluteUri;
	}

	public enum NSUrlRequestCachePolicy
	{
		UseProtocolCachePolicy = 0,
		ReloadIgnoringLocalCacheData = 1,
	}

	public class NSUrlRequest : NSObject
	{
		public NSUrlRequest(NSUrl url) : this(url, NSUrlRequestCachePolicy.UseProtocolCachePolicy, 60) { }

		public NSUrlRequest(NSUrl url, NSUrlRequestCachePolicy cachePolicy, double timeoutInterval)
		{
			Url = url;
			CachePolicy = cachePolicy;
			TimeoutInterval = timeoutInterval;
		}


		public NSUrl Url { get; }
		public NSUrlRequestCachePolicy CachePolicy { get; }
		public double TimeoutInterval { get; }
	}

	public class NSUrlResponse : NSObject
	{
		public NSUrlResponse(NSUrl url) { Url = url; }
		public NSUrl Url { get; }
	}

	public class NSHttpUrlResponse : NSUrlResponse
	{
		public NSHttpUrlResponse(NSUrl url, nint statusCode) : base(url) { StatusCode = statusCode; }
		public nint StatusCode { get; }
	}

	public class NSHttpCookie : NSObject
	{
		internal NSHttpCookie(Cookie cookie) { Cookie = cookie; }
		internal Cookie Cookie { get; }
		public string Name => Cookie.Name;
	}

	// The shared cookie store: the web view's HTTP requests keep their cookies here.
	public class NSHttpCookieStorage : NSObject
	{
		public static NSHttpCookieStorage SharedStorage { get; } = new NSHttpCookieStorage();

		internal CookieContainer Container { get; } = new CookieContainer();

		public NSHttpCookie[] CookiesForUrl(NSUrl url)
		{
			return Container.GetCookies(new Uri(url.AbsoluteString)).Cast<Cookie>().Where(c => !c.Expired)
				.Select(c => new NSHttpCookie(c)).ToArray();
		}

		public void DeleteCookie(NSHttpCookie cookie)
		{
			cookie.Cookie.Expired = true;
		}
	}
}
