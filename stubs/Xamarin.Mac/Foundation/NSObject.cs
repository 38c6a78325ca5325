// Stands in for Xamarin.Mac's Foundation.NSObject and its attributes: a plain managed object; the main thread's
// queue (InvokeOnMainThread / BeginInvokeOnMainThread) is the main loop that NSApplication.Main runs.
using System;
using System.Collections.Concurrent;
using System.Threading;
using ObjCRuntime;

namespace Foundation
{
	[AttributeUsage(AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute() { }
		public RegisterAttribute(string name) { Name = name; }
		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute() { }
		public ExportAttribute(string selector) { Selector = selector; }
		public string Selector { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class OutletAttribute : Attribute
	{
		public OutletAttribute() { }
		public OutletAttribute(string name) { Name = name; }
		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ActionAttribute : ExportAttribute
	{
		public ActionAttribute() { }
		public ActionAttribute(string selector) : base(selector) { }
	}

	public class NSObjectFlag
	{
		public static readonly NSObjectFlag Empty = null;
	}

	public class NSCoder : NSObject
	{
	}

	public class NSAutoreleasePool : NSObject
	{
	}

	public class NSObject : INativeObject, IDisposable, IEquatable<NSObject>
	{
		static long lastHandle;
		static readonly BlockingCollection<Action> MainQueue = new BlockingCollection<Action>();
		static Thread mainThread;

		public NSObject() { Handle = new IntPtr(Interlocked.Increment(ref lastHandle)); }
		/// <summary>
		/// A zero handle gets a fresh number here, unlike Xamarin.Mac, where the object keeps the
		/// handle it is given.
		/// </summary>
		public NSObject(IntPtr handle) { Handle = handle == IntPtr.Zero ? new IntPtr(Interlocked.Increment(ref lastHandle)) : handle; }
		public NSObject(NSCoder coder) : this() { }
		protected NSObject(NSObjectFlag x) : this() { }

		public IntPtr Handle { get; protected set; }

		public virtual void AwakeFromNib() { }

		public void InvokeOnMainThread(Action action)
		{
			// Until a main thread is set, the action runs at once on the calling thread, where
			// Xamarin.Mac would queue it for the main thread.
			if (mainThread == null || Thread.CurrentThread == mainThread)
			{
				action();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				MainQueue.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
				done.Wait();
			}
			if (error != null)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
			}
		}

		public void BeginInvokeOnMainThread(Action action) => MainQueue.Add(action);

		// Sends the selector to the method [Export]ed (or [Action]) under that name; a sender of another type than the
		// method takes is passed as null.
		public bool PerformSelector(Selector selector, NSObject obj)
		{
			// A selector that no method answers gives false here, where Objective-C raises an
			// unrecognized-selector exception.
			foreach (var m in GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			{
				foreach (ExportAttribute export in m.GetCustomAttributes(typeof(ExportAttribute), true))
				{
					if (export.Selector == selector.Name || export.Selector == selector.Name + ":")
					{
						try
						{
							var parameters = m.GetParameters();
							m.Invoke(this, parameters.Length == 0 ? new object[0] : new object[] { parameters[0].ParameterType.IsInstanceOfType(obj) ? obj : null });
						}
						catch (System.Reflection.TargetInvocationException e)
						{
							System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
						}
						return true;
					}
				}
			}
			return false;
		}

		internal static void RunMainLoop(Func<bool> stopped)
		{
			mainThread = Thread.CurrentThread;
			while (!stopped())
			{
				if (MainQueue.TryTake(out var action, 100))
				{
					action();
				}
			}
		}

		internal static void SetMainThread() => mainThread = Thread.CurrentThread;

		internal static void Post(Action action) => MainQueue.Add(action);

		public bool IsEqualTo(NSObject other) => Equals(other);

		public virtual bool Equals(NSObject other) => ReferenceEquals(this, other);

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Nothing is released here; Xamarin.Mac's Dispose releases the native object and clears
		/// Handle.
		/// </summary>
		protected virtual void Dispose(bool disposing) { }
	}

	// The main thread's SynchronizationContext (as Xamarin.Mac's AppKit one): posts to the main loop.
	class MainLoopSynchronizationContext : SynchronizationContext
	{
		public override void Post(SendOrPostCallback d, object state) => NSObject.Post(() => d(state));

		public override void Send(SendOrPostCallback d, object state) => new NSObject().InvokeOnMainThread(() => d(state));

		public override SynchronizationContext CreateCopy() => this;
	}
}
