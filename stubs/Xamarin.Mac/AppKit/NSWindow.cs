// Stands in for Xamarin.Mac's AppKit windows and their controllers: NSWindow, NSPanel, NSWindowDelegate,
// NSWindowController and NSViewController, which load their nib (see Nib.cs) when first asked for Window / View.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public enum NSWindowButton
	{
		CloseButton,
		MiniaturizeButton,
		ZoomButton,
	}

	public class NSWindowDelegate : NSObject
	{
		public virtual bool WindowShouldClose(NSObject sender) => true;
		public virtual void WillClose(NSNotification notification) { }
	}

	public class NSWindow : NSResponder
	{
		internal static readonly List<NSWindow> Open = new List<NSWindow>();
		readonly Dictionary<NSWindowButton, NSButton> buttons = new Dictionary<NSWindowButton, NSButton>();
		NSView contentView;

		public NSWindow() { ContentView = new NSView(); }
		public NSWindow(IntPtr handle) : base(handle) { ContentView = new NSView(); }
		public NSWindow(NSCoder coder) : base(coder) { ContentView = new NSView(); }
		protected NSWindow(NSObjectFlag t) : base(t) { ContentView = new NSView(); }

		public event EventHandler WillClose;

		public string Title { get; set; } = string.Empty;
		public CGRect Frame { get; set; }
		public bool IsVisible { get; private set; }
		public bool IsKeyWindow { get; private set; }
		/// <summary>
		/// Nothing reads this flag here, unlike AppKit, which releases the window on Close when it
		/// is set.
		/// </summary>
		public bool ReleasedWhenClosed { get; set; }
		public NSWindowDelegate Delegate { get; set; }
		public NSWindowController WindowController { get; internal set; }
		public NSWindow AttachedSheet { get; internal set; }

		public NSView ContentView
		{
			get => contentView;
			set
			{
				if (contentView != null)
				{
					contentView.OwnerWindow = null;
				}
				contentView = value;
				value.OwnerWindow = this;
				if (IsVisible)
				{
					value.Display();
				}
			}
		}

		public NSButton StandardWindowButton(NSWindowButton b)
		{
			// A button is made on first request for any window, unlike AppKit, which gives null
			// for a window whose style has no such button.
			if (!buttons.TryGetValue(b, out var button))
			{
				buttons[b] = button = new NSButton();
			}
			return button;
		}

		public void SetContentSize(CGSize size) => Frame = new CGRect(Frame.Location, size);

		// Shown, the window lays out its views: tables ask their data source and delegate for their rows. Open lists
		// the windows back to front.
		public void MakeKeyAndOrderFront(NSObject sender)
		{
			foreach (var window in Open)
			{
				window.IsKeyWindow = false;
			}
			Open.Remove(this);
			Open.Add(this);
			IsVisible = true;
			IsKeyWindow = true;
			// This runs again on each call, even when the window is already shown, so every table
			// reloads its rows; AppKit does not reload tables on ordering a window front.
			ContentView.Display();
		}

		public void OrderOut(NSObject sender)
		{
			IsVisible = false;
			ResignKey();
		}

		// Hidden or closed, the key window hands the keyboard to the frontmost window still shown.
		void ResignKey()
		{
			if (IsKeyWindow)
			{
				IsKeyWindow = false;
				var front = Open.LastOrDefault(w => w.IsVisible && w != this);
				if (front != null)
				{
					front.IsKeyWindow = true;
				}
			}
		}

		public void Close()
		{
			var notification = new NSNotification("NSWindowWillCloseNotification", this);
			Delegate?.WillClose(notification);
			WillClose?.Invoke(this, EventArgs.Empty);
			IsVisible = false;
			ResignKey();
			Open.Remove(this);
		}

		// The close button: the delegate may refuse.
		[Export("performClose:")]
		public void PerformClose(NSObject sender)
		{
			if (Delegate == null || Delegate.WindowShouldClose(this))
			{
				Close();
			}
		}
	}

	public class NSPanel : NSWindow
	{
		public NSPanel() { }
		public NSPanel(IntPtr handle) : base(handle) { }
		public NSPanel(NSCoder coder) : base(coder) { }
	}

	public class NSWindowController : NSResponder
	{
		NSWindow window;

		public NSWindowController() { }
		public NSWindowController(IntPtr handle) : base(handle) { }
		public NSWindowController(NSCoder coder) : base(coder) { }
		public NSWindowController(string windowNibName) { WindowNibName = windowNibName; }
		public NSWindowController(NSWindow window) { Window = window; }

		public string WindowNibName { get; }

		public NSWindow Window
		{
			get
			{
				if (window == null && WindowNibName != null)
				{
					LoadWindow();
				}
				return window;
			}
			set
			{
				window = value;
				if (value != null)
				{
					value.WindowController = this;
				}
			}
		}

		public bool IsWindowLoaded => window != null;

		public virtual void LoadWindow()
		{
			Nib.Load<NSWindow>(WindowNibName, this, w => Window = w);
			WindowDidLoad();
		}

		public virtual void WindowDidLoad() { }

		public virtual void ShowWindow(NSObject sender) => Window.MakeKeyAndOrderFront(sender);

		public virtual void Close() => window?.Close();
	}

	public class NSViewController : NSResponder
	{
		NSView view;

		public NSViewController() { }
		public NSViewController(IntPtr handle) : base(handle) { }
		public NSViewController(NSCoder coder) : base(coder) { }
		public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull) { NibName = nibNameOrNull; NibBundle = nibBundleOrNull; }

		public string NibName { get; }
		public NSBundle NibBundle { get; }
		public string Title { get; set; }

		public NSView View
		{
			get
			{
				if (view == null)
				{
					LoadView();
					ViewDidLoad();
				}
				return view;
			}
			set => view = value;
		}

		public virtual void LoadView()
		{
			if (NibName == null)
			{
				view = new NSView();
				return;
			}
			Nib.Load<NSView>(NibName, this, v => view = v);
		}

		public virtual void ViewDidLoad() { }
	}
}
