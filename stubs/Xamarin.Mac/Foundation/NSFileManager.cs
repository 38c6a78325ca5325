// Stands in for Xamarin.Mac's Foundation system classes: NSFileManager (moves and removes files for real),
// NSFileAttributes, NSSearchPath enums, NSBundle (the program's folder), NSTask (starts a process) and
// NSUserNotificationCenter (keeps the notifications it is given).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Foundation
{
	public enum NSSearchPathDirectory
	{
		DocumentDirectory = 9,
		DesktopDirectory = 12,
		DownloadsDirectory = 15,
		MoviesDirectory = 17,
		MusicDirectory = 18,
		PicturesDirectory = 19,
	}

	public enum NSSearchPathDomain
	{
		User = 1,
	}

	public class NSFileAttributes
	{
		public bool? Immutable { get; set; }
		public bool? Busy { get; set; }
	}

	public class NSFileManager : NSObject
	{
		public static NSFileManager DefaultManager { get; } = new NSFileManager();

		/// <summary>
		/// A destination that already exists makes the move fail with code 512 here, where macOS
		/// reports NSFileWriteFileExistsError, 516.
		/// </summary>
		public bool Move(string srcPath, string dstPath, out NSError error)
		{
			return Run(() =>
			{
				if (Directory.Exists(srcPath))
				{
					Directory.Move(srcPath, dstPath);
				}
				else
				{
					File.Move(srcPath, dstPath);
				}
			}, out error);
		}

		public bool Remove(string path, out NSError error)
		{
			return Run(() =>
			{
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
				else if (File.Exists(path))
				{
					File.Delete(path);
				}
				else
				{
					throw new FileNotFoundException(path);
				}
			}, out error);
		}

		// The immutable and busy flags are macOS file flags; a file here has none, so only its presence is checked.
		public bool SetAttributes(NSFileAttributes attributes, string path, out NSError error)
		{
			return Run(() =>
			{
				if (!File.Exists(path) && !Directory.Exists(path))
				{
					throw new FileNotFoundException(path);
				}
			}, out error);
		}

		public NSUrl[] GetUrls(NSSearchPathDirectory directory, NSSearchPathDomain domains)
		{
			var home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			var name = directory.ToString().Replace("Directory", string.Empty).Replace("Document", "Documents");
			return new[] { new NSUrl(Path.Combine(home, name), true) };
		}

		static bool Run(Action action, out NSError error)
		{
			error = null;
			try
			{
				action();
				return true;
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				// NSFileNoSuchFileError 4, NSFileWriteNoPermissionError 513, NSFileWriteUnknownError 512
				var code = e is FileNotFoundException || e is DirectoryNotFoundException ? 4 : e is UnauthorizedAccessException ? 513 : 512;
				error = new NSError(NSError.CocoaErrorDomain, code);
				return false;
			}
		}
	}

	public class NSBundle : NSObject
	{
		public static NSBundle MainBundle { get; } = new NSBundle();

		public string BundlePath => Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? typeof(NSBundle).Assembly).Location);

		public string PathForResource(string name, string ofType)
		{
			var path = Path.Combine(BundlePath, string.IsNullOrEmpty(ofType) ? name : name + "." + ofType);
			return File.Exists(path) ? path : null;
		}
	}

	public class NSTask : NSObject
	{
		public string LaunchPath { get; set; }
		public string[] Arguments { get; set; }

		public void Launch()
		{
			Process.Start(LaunchPath, string.Join(" ", (Arguments ?? new string[0]).Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")));
		}
	}

	public class NSUserNotification : NSObject
	{
		public string Title { get; set; }
		public string InformativeText { get; set; }
		public bool HasActionButton { get; set; }
	}

	public delegate bool NSUserNotificationCondition(NSUserNotificationCenter center, NSUserNotification notification);

	public class NSUserNotificationCenter : NSObject
	{
		public NSUserNotificationCondition ShouldPresentNotification { get; set; }

		public static NSUserNotificationCenter DefaultUserNotificationCenter { get; } = new NSUserNotificationCenter();

		public List<NSUserNotification> DeliveredNotifications { get; } = new List<NSUserNotification>();

		/// <summary>
		/// The notification counts as delivered at once and ShouldPresentNotification is never
		/// asked, unlike macOS, which delivers a scheduled notification at its delivery date.
		/// </summary>
		public void ScheduleNotification(NSUserNotification notification) => DeliveredNotifications.Add(notification);
	}
}
