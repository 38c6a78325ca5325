/*
 * NSObject wrapper that pairs a setup step with its title, so Cocoa bindings or views can hold it.
 */
using Foundation;

namespace Sync.Desktop.Mac
{
    public class SetupStepInfo : NSObject 
    {
        public SetupStepInfo(SetupStep setupStep,string stepTitle)
        {
            Step = setupStep;
            StepTitle = stepTitle;
        }

        public SetupStep Step { get; private set; }

        public string StepTitle { get; private set; }
    }
}
