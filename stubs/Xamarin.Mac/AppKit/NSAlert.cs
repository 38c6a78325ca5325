// Stands in for Xamarin.Mac's AppKit.NSAlert: RunModal prints the alert and answers the button that the user chose
// beforehand with the command "answer N" (see UserInput.cs), else the first (default) button.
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
		public string InformativeText { get; set; } = string.Empty;
		public NSAlertStyle AlertStyle { get; set; }

		public NSButton AddButton(string title)
		{
			var button = new NSButton { Title = title };
			buttons.Add(button);
			return button;
		}

		internal static int NextAnswer { get; set; } = 1;

		public nint RunModal()
		{
			var answer = NextAnswer;
			NextAnswer = 1;
			Console.WriteLine("alert: {0}{1} [{2}] answered {3}", MessageText, string.IsNullOrEmpty(InformativeText) ? string.Empty : " - " + InformativeText, string.Join(" | ", buttons.ConvertAll(b => b.Title)), answer <= buttons.Count ? buttons[answer - 1].Title : answer.ToString());
			return (nint)((long)NSAlertButtonReturn.First + answer - 1);
		}
	}
}
