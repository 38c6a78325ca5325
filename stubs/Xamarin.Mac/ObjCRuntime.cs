// Stands in for Xamarin.Mac's ObjCRuntime namespace: selectors, native-object handles and dlopen/dlsym.
using System;
using Foundation;

namespace ObjCRuntime
{
	public interface INativeObject
	{
		IntPtr Handle { get; }
	}

	public class Selector
	{
		public Selector(string name) { Name = name; }
		public string Name { get; }
		public override string ToString() => Name;
	}

	// There is no Objective-C runtime here: nothing loads a macOS framework, so every pointer lookup finds nothing; a
	// string constant is a string object of its name.
	public static class Dlfcn
	{
		public static IntPtr dlopen(string path, int mode) => IntPtr.Zero;
		public static int dlclose(IntPtr handle) => 0;
		public static IntPtr GetIntPtr(IntPtr handle, string symbol) => IntPtr.Zero;
		public static NSString GetStringConstant(IntPtr handle, string symbol) => new NSString(symbol);
	}
}
