// Stands in for the user's mouse and keyboard on the host: a thread reads lines from standard input and runs each on
// the main loop as one of these commands:
//   menu TITLE[/SUBTITLE]  opens the status-bar menu (and the submenu), its delegate hearing MenuWillOpen first, and
//                          clicks the item; an item with a submenu only opens it
//   send [N.]ACTION:       sends the action to the owner of the control last set, else along the responder chain of
//                          the key window (or to its responder N, as `show` numbers them)
//   set [N.]OUTLET VALUE   types VALUE into a text field (its owner hears controlTextDidChange:), sets a button's or
//                          check box's state (1/0, On/Off) or a path control's path
//   answer N               the next alert answers its Nth button
//   hold [KEY...]          holds down the modifier keys (Shift, Control, Alternate, Command) until the next hold
//   show                   prints the open windows, their responders' outlets and table rows, the status-bar menu
//                          and the notifications delivered
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	static class UserInput
	{
		const int SigTtin = 21;
		static readonly IntPtr SigIgn = new IntPtr(1);
		static NSObject lastOwner;
		static NSObject lastControl;

		[DllImport("libc")]
		static extern IntPtr signal(int signum, IntPtr handler);

		// Started in the background from a terminal, the program gets no input: the read fails (SIGTTIN ignored)
		// instead of the terminal stopping the program.
		internal static void Start()
		{
			signal(SigTtin, SigIgn);
			new Thread(() =>
			{
				try
				{
					var input = new StreamReader(Console.OpenStandardInput());
					for (var line = input.ReadLine(); line != null; line = input.ReadLine())
					{
						var command = line.Trim();
						if (command.Length > 0)
						{
							NSObject.Post(() => Run(command));
						}
					}
				}
				catch (IOException)
				{
				}
			}) { IsBackground = true, Name = "User input" }.Start();
		}

		static void Run(string line)
		{
			var words = line.Split(new[] { ' ' }, 2);
			var argument = words.Length > 1 ? words[1].Trim() : string.Empty;
			switch (words[0])
			{
				case "menu":
					Menu(argument);
					break;
				case "send":
					Send(argument);
					break;
				case "set":
					Set(argument);
					break;
				case "answer":
					NSAlert.NextAnswer = int.TryParse(argument, out var answer) && answer > 0 ? answer : 1;
					break;
				case "hold":
					Hold(argument);
					break;
				case "show":
					Show();
					break;
				default:
					Console.WriteLine("unknown command: {0} (menu, send, set, answer, hold, show)", line);
					break;
			}
		}

		static void Menu(string path)
		{
			var statusItem = NSStatusBar.SystemStatusBar.Items.LastOrDefault();
			if (statusItem?.Menu == null || !statusItem.Enabled)
			{
				Console.WriteLine("menu: the status-bar item is disabled");
				return;
			}
			var menu = statusItem.Menu;
			NSMenuItem item = null;
			foreach (var title in path.Split('/'))
			{
				if (!Open(menu))
				{
					Console.WriteLine("menu: {0} does not open", item?.Title ?? "the menu");
					return;
				}
				item = menu.ItemArray().FirstOrDefault(i => string.Equals(i.Title, title.Trim(), StringComparison.OrdinalIgnoreCase));
				if (item == null || item.Hidden || !item.Enabled)
				{
					Console.WriteLine("menu: {0} is {1}", title, item == null ? "not in the menu" : item.Hidden ? "hidden" : "disabled");
					return;
				}
				menu = item.Submenu;
			}
			if (menu != null)
			{
				Open(menu);
				PrintMenu(menu, "  ");
			}
			else if (item.Action != null && !NSApplication.SharedApplication.SendAction(item.Action, item.Target, item))
			{
				Console.WriteLine("menu: nobody answers {0}", item.Action);
			}
		}

		static bool Open(NSMenu menu)
		{
			menu.TrackingCancelled = false;
			menu.Delegate?.MenuWillOpen(menu);
			return !menu.TrackingCancelled;
		}

		// "N.NAME" names responder N of `show`, "NAME" any responder of the key window.
		static List<NSObject> Targets(ref string name)
		{
			var chain = NSApplication.Responders();
			var dot = name.IndexOf('.');
			if (dot > 0 && int.TryParse(name.Substring(0, dot), out var number))
			{
				name = name.Substring(dot + 1);
				return chain.Skip(number - 1).Take(1).ToList();
			}
			return chain;
		}

		static void Send(string action)
		{
			var targets = Targets(ref action);
			if (targets.Contains(lastOwner))
			{
				targets.Insert(0, lastOwner);
			}
			var selector = new Selector(action);
			if (!targets.Any(t => t.PerformSelector(selector, t == lastOwner ? lastControl : null)))
			{
				Console.WriteLine("send: nobody answers {0}", action);
			}
		}

		static void Set(string argument)
		{
			var words = argument.Split(new[] { ' ' }, 2);
			var name = words[0];
			var value = words.Length > 1 ? words[1] : string.Empty;
			var owner = Targets(ref name).FirstOrDefault(t => Outlets(t).Any(p => p.Name == name));
			var outlet = owner == null ? null : Outlets(owner).First(p => p.Name == name).GetValue(owner);
			if (outlet is NSView view && (view.Hidden || (view as NSControl)?.Enabled == false))
			{
				Console.WriteLine("set: {0} is {1}", name, view.Hidden ? "hidden" : "disabled");
				return;
			}
			switch (outlet)
			{
				case NSPathControl pathControl:
					pathControl.Url = new NSUrl(value, true);
					pathControl.ClickedPathItem = new NSPathComponentCell { Url = pathControl.Url };
					break;
				case NSButton button when Enum.TryParse<NSCellStateValue>(value, true, out var state):
					button.State = state;
					break;
				case NSTextField field:
					field.StringValue = value;
					owner.PerformSelector(new Selector("controlTextDidChange:"), new NSNotification("NSControlTextDidChangeNotification", field));
					break;
				case NSTextView text:
					text.Value = value;
					break;
				default:
					Console.WriteLine(owner == null ? "set: no responder has the outlet {0}" : "set: {0} takes no \"{1}\"", name, value);
					return;
			}
			lastOwner = owner;
			lastControl = (NSObject)outlet;
		}

		static void Hold(string keys)
		{
			NSEvent.CurrentModifierFlags = 0;
			foreach (var key in keys.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (Enum.TryParse<NSEventModifierMask>(key + "KeyMask", true, out var mask))
				{
					NSEvent.CurrentModifierFlags |= mask;
				}
				else
				{
					Console.WriteLine("hold: no key {0}", key);
				}
			}
		}

		static IEnumerable<PropertyInfo> Outlets(NSObject target)
		{
			for (var type = target.GetType(); type != typeof(NSObject); type = type.BaseType)
			{
				foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(p => p.IsDefined(typeof(OutletAttribute), false)))
				{
					yield return property;
				}
			}
		}

		static void Show()
		{
			var chain = NSApplication.Responders();
			foreach (var window in NSWindow.Open.Where(w => w.IsVisible).Reverse())
			{
				Console.WriteLine("window \"{0}\"{1}{2}{3}", window.Title, window.IsKeyWindow ? " key" : string.Empty,
					window == NSApplication.SharedApplication.ModalWindow ? " modal" : string.Empty,
					NSWindow.Open.Any(w => w.AttachedSheet == window) ? " sheet" : string.Empty);
				foreach (var responder in NSApplication.WindowResponders(window))
				{
					var number = chain.IndexOf(responder) + 1;
					Console.WriteLine("  {0} {1}", number > 0 ? number.ToString() : "-", responder.GetType().Name);
					foreach (var outlet in Outlets(responder))
					{
						Console.WriteLine("      {0}: {1}", outlet.Name, Describe(outlet.GetValue(responder)));
					}
				}
			}
			var statusItem = NSStatusBar.SystemStatusBar.Items.LastOrDefault();
			if (statusItem != null)
			{
				Console.WriteLine("status-bar item \"{0}\"{1}", statusItem.ToolTip, statusItem.Enabled ? string.Empty : " disabled");
				PrintMenu(statusItem.Menu, "  ");
			}
			foreach (var notification in NSUserNotificationCenter.DefaultUserNotificationCenter.DeliveredNotifications)
			{
				Console.WriteLine("notification \"{0}\": {1}", notification.Title, notification.InformativeText);
			}
		}

		static void PrintMenu(NSMenu menu, string indent)
		{
			foreach (var item in menu?.ItemArray() ?? new NSMenuItem[0])
			{
				Console.WriteLine("{0}{1}{2}{3}", indent, item.IsSeparatorItem ? "---" : item.Title, item.Enabled ? string.Empty : " disabled", item.Hidden ? " hidden" : string.Empty);
				PrintMenu(item.Submenu, indent + "  ");
			}
		}

		static string Describe(object outlet)
		{
			string text;
			switch (outlet)
			{
				case NSPathControl pathControl:
					text = "path " + pathControl.Url?.Path;
					break;
				case NSButton button:
					text = $"\"{button.Title}\" state {button.State}";
					break;
				case NSTableView table:
					text = table.RowViews.Count + " rows";
					break;
				case NSControl control:
					text = $"\"{control.StringValue}\"";
					break;
				case NSTextView textView:
					text = $"\"{textView.Value}\"";
					break;
				case NSWindow window:
					text = $"window \"{window.Title}\"{(window.IsVisible ? " shown" : string.Empty)}";
					break;
				default:
					text = outlet?.GetType().Name ?? "none";
					break;
			}
			var view = outlet as NSView;
			return text.Replace("\n", "\\n").Replace("\r", "\\r") + ((outlet as NSControl)?.Enabled == false ? " disabled" : string.Empty) + (view != null && view.Hidden ? " hidden" : string.Empty);
		}
	}
}
