/*
 * Forwards the setup window's close callbacks to its controller. The controller decides whether
 * the window may close and, after it closes, what to report. A null controller is rejected at
 * construction.
 */
using AppKit;
using Foundation;
using Sync.Common.Contracts;

namespace Sync.Desktop.Mac.Setup
{
    class InitialSetupViewContainerWindowDelegate : NSWindowDelegate
    {
        readonly InitialSetupViewContainerWindowController viewController;

        public InitialSetupViewContainerWindowDelegate(InitialSetupViewContainerWindowController viewController)
        {
            Guard.NotNull(viewController, "viewController");

            this.viewController = viewController;
        }

        public override bool WindowShouldClose(NSObject sender)
        {
            return viewController.WindowShouldClose();
        }

        public override void WillClose(NSNotification notification)
        {
            viewController.WindowWillClose();
        }        
    }
}
