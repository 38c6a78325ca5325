/*
 * Contract for one step of a setup flow: it exposes its view, title and step kind, reports when
 * moving on becomes possible, and advances through Next.
 */
namespace Sync.Desktop.Mac
{
    using System;
    using AppKit;
    using global::Sync.Desktop.Core.Application;

    public interface ISetupStepViewController
    {
        event EventHandler<NextEnabledChangedEventArgs> NextEnabledChanged;

        string StepTitle { get; }

        NSView SetupStepView { get; }

        bool IsFinalStep { get; }

        SetupStep Step { get; }

        WelcomeTourConfiguration Configuration { get; set; }

        void Next();
    }
}
