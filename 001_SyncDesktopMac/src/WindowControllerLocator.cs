/*
 * Supplies window controllers by resolving their type from the Unity container given at
 * construction, so they get their dependencies from the container's registrations.
 */
namespace Sync.Desktop.Mac {
	using AppKit;
	using Microsoft.Practices.Unity;
	using Sync.Common.Contracts;

	public class WindowControllerLocator:IWindowControllerLocator {

		readonly IUnityContainer unityContainer;

		public WindowControllerLocator(IUnityContainer unityContainer)
		{
			Guard.NotNull(unityContainer, nameof(unityContainer));

			this.unityContainer = unityContainer;
		}

		public T GetWindowController<T>() where T : NSWindowController {
			return unityContainer.Resolve<T>();
		}
	}
}
