/*
 * Obtains a view controller instance of a requested type.
 */
namespace Sync.Desktop.Mac
{
    using AppKit;

    public interface IViewControllerLocator
    {
        T GetViewController<T>() where T : NSViewController;
    }
}
