// Stands in for Xamarin.Mac's CoreFoundation.CFString: a string behind a handle, as 028's MacDeviceIDProvider uses it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace CoreFoundation
{
	public class CFString
	{
		static readonly ConcurrentDictionary<IntPtr, string> Strings = new ConcurrentDictionary<IntPtr, string>();
		static long lastHandle;
		readonly string value;

		public CFString(string str)
		{
			value = str;
			Handle = new IntPtr(Interlocked.Increment(ref lastHandle));
			Strings[Handle] = str;
		}

		// A handle this stand-in did not give out (a native library's) reads as null, IntPtr.Zero too.
		public CFString(IntPtr handle)
		{
			Handle = handle;
			Strings.TryGetValue(handle, out value);
		}

		public IntPtr Handle { get; }

		public override string ToString() => value;
	}
}
