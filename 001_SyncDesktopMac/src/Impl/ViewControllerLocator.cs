/*
 * Hands out view controllers by resolving them from an injected Unity container.
 */
namespace Sync.Desktop.Mac.Impl
{
    using AppKit;
    using Microsoft.Practices.Unity;
    using Sync.Common.Contracts;

    public class ViewControllerLocator : IViewControllerLocator
    {
        private readonly IUnityContainer container;

        /// <summary>
        /// The container is required and kept for the object's lifetime; a null one is rejected by
        /// Guard.
        /// </summary>
        public ViewControllerLocator(IUnityContainer container)
        {
            Guard.NotNull(container, "container");
            this.container = container;
        }

        public T GetViewController<T>() where T : NSViewController
        {
            // Each call defers to Unity, so the container's registration for T decides whether a
            // fresh or shared controller is returned.
            return this.container.Resolve<T>();
        }
    }
}
