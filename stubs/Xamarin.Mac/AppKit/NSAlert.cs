// Stands in for Xamarin.Mac's AppKit.NSAlert: no one is there to click, so RunModal answers the first (default) button.
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
	public enum NSAlertStyle
	{
		Warning = 0,
		Informational = 1,
		Critical = 2,
	}

	public enum NSAlertButtonReturn
	{
		First = 1000,
		Second = 1001,
		Third = 1002,
	}

	public class NSAlert : NSObject
	{
		readonly List<NSButton> buttons = new List<NSButton>();

		public string MessageText { get; set; } = string.Empty;
		public NSAlertStyle AlertStyle { get; set; }

		public NSButton AddButton(string title)
		{
			var button = new NSButton { Title = title };
			buttons.Add(button);
			return button;
		}

		public nint RunModal() => (nint)(long)NSAlertButtonReturn.First;
	}
}
