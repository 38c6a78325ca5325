/*
 * Obtains a window controller instance of a requested type.
 */
namespace Sync.Desktop.Mac
{
    using AppKit;

    public interface IWindowControllerLocator
    {
        T GetWindowController<T>() where T : NSWindowController;
    }
}
