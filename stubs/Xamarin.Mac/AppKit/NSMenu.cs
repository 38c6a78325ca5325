// Stands in for Xamarin.Mac's AppKit menus and the status bar: NSMenu, NSMenuItem, NSMenuDelegate, NSStatusBar,
// NSStatusItem: plain objects that keep their items and properties.
using System;
using System.Collections.Generic;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSMenuDelegate : NSObject
	{
		public virtual void MenuWillOpen(NSMenu menu) { }
		public virtual void MenuWillHighlightItem(NSMenu menu, NSMenuItem item) { }
	}

	public class NSMenu : NSObject
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem>();

		public NSMenuDelegate Delegate { get; set; }
		public bool AutoEnablesItems { get; set; } = true;
		public bool MenuChangedMessagesEnabled { get; set; }

		public NSMenuItem[] ItemArray() => items.ToArray();

		public void AddItem(NSMenuItem newItem) => items.Add(newItem);

		public void InsertItem(NSMenuItem newItem, nint index) => items.Insert((int)index, newItem);

		public void RemoveItem(NSMenuItem item) => items.Remove(item);

		public void RemoveAllItems() => items.Clear();

		internal bool TrackingCancelled { get; set; }

		public void CancelTracking() => TrackingCancelled = true;

		/// <summary>
		/// This does nothing, not even set TrackingCancelled as CancelTracking does, unlike AppKit,
		/// which closes the open menu without animation.
		/// </summary>
		public void CancelTrackingWithoutAnimation() { }
	}

	public class NSMenuItem : NSObject
	{
		public NSMenuItem() : this(string.Empty) { }
		public NSMenuItem(string title) { Title = title; }
		/// <summary>
		/// The charCode argument is ignored here, unlike AppKit, which makes it the item's key
		/// equivalent.
		/// </summary>
		public NSMenuItem(string title, Selector selectorAction, string charCode) : this(title) { Action = selectorAction; }

		public static NSMenuItem SeparatorItem => new NSMenuItem { IsSeparatorItem = true };

		public string Title { get; set; }
		public bool IsSeparatorItem { get; private set; }
		public bool Enabled { get; set; } = true;
		public bool Hidden { get; set; }
		public string ToolTip { get; set; }
		public string Identifier { get; set; }
		public NSImage Image { get; set; }
		public NSMenu Submenu { get; set; }
		public NSView View { get; set; }
		public NSObject Target { get; set; }
		public Selector Action { get; set; }
	}

	public class NSStatusItem : NSObject
	{
		public nfloat Length { get; set; }
		public NSImage Image { get; set; }
		public bool HighlightMode { get; set; }
		public NSMenu Menu { get; set; }
		public bool Enabled { get; set; } = true;
		public string ToolTip { get; set; }
	}

	public class NSStatusBar : NSObject
	{
		public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar();

		public List<NSStatusItem> Items { get; } = new List<NSStatusItem>();

		public NSStatusItem CreateStatusItem(nfloat length)
		{
			var item = new NSStatusItem { Length = length };
			Items.Add(item);
			return item;
		}
	}
}
