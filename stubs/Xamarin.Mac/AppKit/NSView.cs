// Stands in for Xamarin.Mac's AppKit views and controls: plain objects that keep their properties and their
// subviews; a button's click is its Activated event or its Target/Action.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	[Flags]
	public enum NSViewResizingMask
	{
		NotSizable = 0,
		MinXMargin = 1,
		WidthSizable = 2,
		MaxXMargin = 4,
		MinYMargin = 8,
		HeightSizable = 16,
		MaxYMargin = 32,
	}

	public enum NSCellStateValue : long
	{
		Mixed = -1,
		Off = 0,
		On = 1,
	}

	public enum NSTextAlignment : ulong
	{
		Left = 0,
		Right = 1,
		Center = 2,
		Justified = 3,
		Natural = 4,
	}

	public class NSView : NSResponder
	{
		readonly List<NSView> subviews = new List<NSView>();

		public NSView() { }
		public NSView(CGRect frameRect) { Frame = frameRect; }
		public NSView(IntPtr handle) : base(handle) { }
		public NSView(NSCoder coder) : base(coder) { }
		protected NSView(NSObjectFlag t) : base(t) { }

		/// <summary>
		/// Setting the frame never moves or resizes the subviews, unlike AppKit, which does this by
		/// their AutoresizingMask while AutoresizesSubviews is true.
		/// </summary>
		public CGRect Frame { get; set; }
		public bool Hidden { get; set; }
		public string ToolTip { get; set; }
		public NSViewResizingMask AutoresizingMask { get; set; }
		public bool AutoresizesSubviews { get; set; } = true;
		public NSView Superview { get; private set; }
		public NSView[] Subviews => subviews.ToArray();
		public NSWindow Window => OwnerWindow ?? Superview?.Window;
		internal NSWindow OwnerWindow { get; set; }
		internal NSObject NibOwner { get; set; }

		public void AddSubview(NSView aView)
		{
			aView.RemoveFromSuperview();
			subviews.Add(aView);
			aView.Superview = this;
			DisplayIfVisible(aView);
		}

		public void RemoveFromSuperview()
		{
			Superview?.subviews.Remove(this);
			Superview = null;
		}

		public void ReplaceSubviewWith(NSView oldView, NSView newView)
		{
			var index = subviews.IndexOf(oldView);
			newView.RemoveFromSuperview();
			if (index < 0)
			{
				subviews.Add(newView);
			}
			else
			{
				subviews[index] = newView;
				oldView.Superview = null;
			}
			newView.Superview = this;
			DisplayIfVisible(newView);
		}

		// Shown in a window, a view lays out its subviews (a table loads its rows).
		internal virtual void Display()
		{
			foreach (var view in subviews.ToList())
			{
				view.Display();
			}
		}

		void DisplayIfVisible(NSView view)
		{
			if (Window != null && Window.IsVisible)
			{
				view.Display();
			}
		}

		public void SetFrameOrigin(CGPoint newOrigin) => Frame = new CGRect(newOrigin, Frame.Size);
	}

	public class NSControl : NSView
	{
		public NSControl() { }
		public NSControl(CGRect frameRect) : base(frameRect) { }
		public NSControl(IntPtr handle) : base(handle) { }
		public NSControl(NSCoder coder) : base(coder) { }

		public bool Enabled { get; set; } = true;
		public string StringValue { get; set; } = string.Empty;
		/// <summary>
		/// The getter builds a new plain string from StringValue, and the setter keeps only the
		/// text, so fonts and colours set here are lost, unlike AppKit, which keeps the attributes.
		/// </summary>
		public NSAttributedString AttributedStringValue { get => new NSAttributedString(StringValue); set => StringValue = value?.Value ?? string.Empty; }
		public double DoubleValue { get => double.TryParse(StringValue, out var d) ? d : 0; set => StringValue = value.ToString(); }
		public NSTextAlignment Alignment { get; set; }
		public NSObject Target { get; set; }
		public Selector Action { get; set; }
	}

	public class NSButton : NSControl
	{
		public NSButton() { }
		public NSButton(CGRect frameRect) : base(frameRect) { }
		public NSButton(IntPtr handle) : base(handle) { }
		public NSButton(NSCoder coder) : base(coder) { }

		public string Title { get => StringValue; set => StringValue = value ?? string.Empty; }
		public NSAttributedString AttributedTitle { get => AttributedStringValue; set => AttributedStringValue = value; }
		public NSCellStateValue State { get; set; }
		public NSImage Image { get; set; }
		public string KeyEquivalent { get; set; } = string.Empty;
	}

	public class NSTextField : NSControl
	{
		public NSTextField() { }
		public NSTextField(CGRect frameRect) : base(frameRect) { }
		public NSTextField(IntPtr handle) : base(handle) { }
		public NSTextField(NSCoder coder) : base(coder) { }

		public bool Editable { get; set; } = true;
	}

	public class NSTextView : NSView
	{
		public NSTextView() { }
		public NSTextView(CGRect frameRect) : base(frameRect) { }
		public NSTextView(IntPtr handle) : base(handle) { }
		public NSTextView(NSCoder coder) : base(coder) { }

		public string Value { get; set; } = string.Empty;
		public bool Editable { get; set; } = true;
	}

	public class NSImageView : NSControl
	{
		public NSImageView() { }
		public NSImageView(CGRect frameRect) : base(frameRect) { }
		public NSImageView(IntPtr handle) : base(handle) { }
		public NSImageView(NSCoder coder) : base(coder) { }

		public NSImage Image { get; set; }
	}

	public class NSBox : NSView
	{
		public NSBox() { }
		public NSBox(IntPtr handle) : base(handle) { }
		public NSBox(NSCoder coder) : base(coder) { }
	}

	public class NSScrollView : NSView
	{
		public NSScrollView() { }
		public NSScrollView(IntPtr handle) : base(handle) { }
		public NSScrollView(NSCoder coder) : base(coder) { }
	}

	public class NSProgressIndicator : NSView
	{
		public NSProgressIndicator() { }
		public NSProgressIndicator(IntPtr handle) : base(handle) { }
		public NSProgressIndicator(NSCoder coder) : base(coder) { }

		public double DoubleValue { get; set; }
		public bool IsAnimating { get; private set; }

		public void StartAnimation(NSObject sender) => IsAnimating = true;

		public void StopAnimation(NSObject sender) => IsAnimating = false;
	}

	public class NSPathComponentCell : NSObject
	{
		public NSUrl Url { get; set; }
	}

	public class NSPathControl : NSControl
	{
		public NSPathControl() { }
		public NSPathControl(IntPtr handle) : base(handle) { }
		public NSPathControl(NSCoder coder) : base(coder) { }

		public NSUrl Url { get; set; }

		// The path item the user clicked: here the shown folder unless a click chose another.
		public NSPathComponentCell ClickedPathItem { get; set; }
	}

	public class NSTabViewItem : NSObject
	{
		public NSTabViewItem() { }
		public NSTabViewItem(NSCoder coder) : base(coder) { }

		NSView view = new NSView();
		NSViewController viewController;

		// The item's view stands where the tab view shows it; a view controller brings its own view.
		public NSView View
		{
			get => view;
			set
			{
				view.Superview?.ReplaceSubviewWith(view, value);
				view = value;
			}
		}

		public NSViewController ViewController
		{
			get => viewController;
			set
			{
				viewController = value;
				View = value.View;
			}
		}
	}

	public class NSTableCellView : NSView
	{
		public NSTableCellView() { }
		public NSTableCellView(IntPtr handle) : base(handle) { }
		public NSTableCellView(NSCoder coder) : base(coder) { }
	}
}
