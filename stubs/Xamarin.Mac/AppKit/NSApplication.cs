// Stands in for Xamarin.Mac's AppKit.NSApplication and its delegate: Main creates the class registered as
// "AppDelegate", calls DidFinishLaunching, runs the main loop (what is invoked on the main thread) until Terminate,
// then calls WillTerminate and ends the process (the host's terminate never returns). RunModalForWindow runs the
// loop until StopModal. The user's input comes from standard input (UserInput.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public enum NSApplicationActivationPolicy
	{
		Regular,
		Accessory,
		Prohibited,
	}

	public class NSResponder : NSObject
	{
		public NSResponder() { }
		public NSResponder(IntPtr handle) : base(handle) { }
		public NSResponder(NSCoder coder) : base(coder) { }
		protected NSResponder(NSObjectFlag t) : base(t) { }
	}

	public class NSApplicationDelegate : NSObject
	{
		public virtual void DidFinishLaunching(NSNotification notification) { }
		public virtual void WillTerminate(NSNotification notification) { }
		public virtual NSMenu ApplicationDockMenu(NSApplication sender) => null;
		public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows) => true;
		public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;
	}

	public class NSApplication : NSResponder
	{
		static volatile bool terminated;
		readonly Stack<NSWindow> modalWindows = new Stack<NSWindow>();
		bool stopModal;

		public NSApplication() { }
		public NSApplication(NSCoder coder) : base(coder) { }
		protected internal NSApplication(IntPtr handle) : base(handle) { }
		protected NSApplication(NSObjectFlag t) : base(t) { }

		public static NSApplication SharedApplication { get; private set; }

		public NSApplicationDelegate Delegate { get; set; }

		public NSApplicationActivationPolicy ActivationPolicy { get; set; }

		public NSWindow ModalWindow => modalWindows.Count > 0 ? modalWindows.Peek() : null;

		public NSWindow[] Windows => NSWindow.Open.ToArray();

		// Makes the calling thread the main thread, with the main loop as its SynchronizationContext.
		public static void Init()
		{
			SharedApplication = SharedApplication ?? new NSApplication();
			SetMainThread();
			SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext());
		}

		public static void Main(string[] args)
		{
			Init();
			var delegateType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => Nib.TypesOf(a))
				.First(t => Nib.RegisteredName(t) == "AppDelegate");
			var appDelegate = (NSApplicationDelegate)Activator.CreateInstance(delegateType);
			SharedApplication.Delegate = appDelegate;
			appDelegate.DidFinishLaunching(new NSNotification("NSApplicationDidFinishLaunchingNotification", SharedApplication));
			UserInput.Start();
			RunMainLoop(() => terminated);
			appDelegate.WillTerminate(new NSNotification("NSApplicationWillTerminateNotification", SharedApplication));
			Environment.Exit(0);
		}

		public void Terminate(NSObject sender)
		{
			terminated = true;
		}

		public nint RunModalForWindow(NSWindow window)
		{
			modalWindows.Push(window);
			window.MakeKeyAndOrderFront(this);
			stopModal = false;
			RunMainLoop(() => stopModal || terminated);
			stopModal = false;
			modalWindows.Pop();
			return -1000; // NSModalResponseStop
		}

		public void StopModal()
		{
			stopModal = true;
		}

		public void BeginSheet(NSWindow sheet, NSWindow docWindow)
		{
			docWindow.AttachedSheet = sheet;
			sheet.MakeKeyAndOrderFront(this);
		}

		public void EndSheet(NSWindow sheet)
		{
			foreach (var window in NSWindow.Open.Where(w => w.AttachedSheet == sheet).ToList())
			{
				window.AttachedSheet = null;
			}
		}

		public virtual void SendEvent(NSEvent theEvent) { }

		// Sends the action to the target, or else along the responder chain.
		public bool SendAction(Selector theAction, NSObject theTarget, NSObject sender)
		{
			var targets = theTarget != null ? new List<NSObject> { theTarget } : Responders();
			return targets.Any(t => t.PerformSelector(theAction, sender));
		}

		// The responder chain: the key window's responders, then those of the window it is a sheet of, then the delegate.
		internal static List<NSObject> Responders()
		{
			var chain = new List<NSObject>();
			for (var window = NSWindow.Open.FirstOrDefault(w => w.IsKeyWindow); window != null; window = NSWindow.Open.FirstOrDefault(w => w.AttachedSheet == window))
			{
				chain.AddRange(WindowResponders(window));
			}
			chain.Add(SharedApplication.Delegate);
			return chain.Where(r => r != null).Distinct().ToList();
		}

		// A window, its controller, the owners of the views loaded into it (its tables' rows too), its delegate.
		internal static IEnumerable<NSObject> WindowResponders(NSWindow window)
		{
			return new NSObject[] { window, window.WindowController }.Concat(ViewOwners(window.ContentView)).Concat(new NSObject[] { window.Delegate }).Where(r => r != null).Distinct();
		}

		static IEnumerable<NSObject> ViewOwners(NSView view)
		{
			return new[] { view.NibOwner }.Concat(view.Subviews.SelectMany(ViewOwners));
		}
	}

	public enum NSEventType
	{
		LeftMouseDown = 1,
		KeyDown = 10,
		KeyUp = 11,
	}

	[Flags]
	public enum NSEventModifierMask : ulong
	{
		AlphaShiftKeyMask = 1 << 16,
		ShiftKeyMask = 1 << 17,
		ControlKeyMask = 1 << 18,
		AlternateKeyMask = 1 << 19,
		CommandKeyMask = 1 << 20,
		DeviceIndependentModifierFlagsMask = 0xffff0000,
	}

	public class NSEvent : NSObject
	{
		// The modifier keys that the user holds down (the command "hold", see UserInput.cs).
		public static NSEventModifierMask CurrentModifierFlags { get; internal set; }
		public NSEventType Type { get; set; }
		public NSEventModifierMask ModifierFlags { get; set; }
		public string Characters { get; set; }
		public string CharactersIgnoringModifiers { get; set; }
	}

	public class NSRunningApplication : NSObject
	{
		public int ProcessIdentifier { get; private set; }

		// The instances of this program that run now (any bundle identifier names this program here).
		public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier)
		{
			var self = System.Reflection.Assembly.GetEntryAssembly()?.Location;
			var found = new List<NSRunningApplication>();
			foreach (var dir in System.IO.Directory.GetDirectories("/proc"))
			{
				if (!int.TryParse(System.IO.Path.GetFileName(dir), out var pid))
				{
					continue;
				}
				try
				{
					var args = System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "cmdline")).Split('\0');
					if (self != null && args.Any(a => a.Length > 0 && System.IO.Path.GetFileName(a) == System.IO.Path.GetFileName(self)))
					{
						found.Add(new NSRunningApplication { ProcessIdentifier = pid });
					}
				}
				catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException || e is ArgumentException)
				{
				}
			}
			return found.ToArray();
		}
	}
}
