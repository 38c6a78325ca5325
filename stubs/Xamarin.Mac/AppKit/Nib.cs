// Stands in for the interface files (.xib/.nib) that the host loads: the class registered under a nib's name is
// created through its (NSCoder) or (IntPtr) constructor, every [Outlet] property of it and of its owner is filled
// with a new instance of the property's type (views, and tab items' views, placed in the top view or the window's
// content view), then both get AwakeFromNib. A top view records its owner (the responder chain reaches it so).
using System;
using System.Linq;
using System.Reflection;
using Foundation;

namespace AppKit
{
	static class Nib
	{
		const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Type[] TypesOf(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null).ToArray();
			}
		}

		internal static string RegisteredName(Type type)
		{
			var register = type.GetCustomAttribute<RegisterAttribute>(false);
			return register == null ? null : register.Name ?? type.Name;
		}

		// Loads the nib: its top object (of the registered class, else of the base type) given to the owner, then the outlets.
		internal static void Load<T>(string nibName, NSObject owner, Action<T> setTop) where T : NSObject
		{
			var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(TypesOf)
				.FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && RegisteredName(t) == nibName) ?? typeof(T);
			var top = (T)Create(type);
			setTop(top);
			if (top is NSView view)
			{
				view.NibOwner = owner;
			}
			FillOutlets(top, top);
			FillOutlets(owner, top);
			top.AwakeFromNib();
			owner.AwakeFromNib();
		}

		static object Create(Type type)
		{
			foreach (var argument in new object[] { new NSCoder(), IntPtr.Zero })
			{
				var constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { argument.GetType() }, null);
				if (constructor != null)
				{
					return constructor.Invoke(new[] { argument });
				}
			}
			return Activator.CreateInstance(type, true);
		}

		static void FillOutlets(NSObject target, NSObject top)
		{
			for (var type = target.GetType(); type != null && type != typeof(NSObject); type = type.BaseType)
			{
				foreach (var property in type.GetProperties(InstanceMembers).Where(p => p.IsDefined(typeof(OutletAttribute), false) && p.GetValue(target) == null))
				{
					var value = Create(property.PropertyType);
					property.SetValue(target, value);
					var view = value as NSView ?? (value as NSTabViewItem)?.View;
					var parent = top is NSWindow window ? window.ContentView : top as NSView;
					if (view != null && parent != null && view != parent)
					{
						parent.AddSubview(view);
					}
				}
			}
		}
	}
}
