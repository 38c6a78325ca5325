/*
 * Feeds a table with one row per setup step controller. Each row's value is a SetupStepInfo built
 * from the step and its title. An indexer looks up a controller by step.
 */
namespace Sync.Desktop.Mac
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using AppKit;
    using Foundation;

    using Sync.Common.Contracts;

    public class SetupStepsTableDataSource : NSTableViewDataSource
    {
        private readonly Dictionary<SetupStep, ISetupStepViewController> setupSteps;

        public SetupStepsTableDataSource(List<ISetupStepViewController> setupSteps)
        {
            Guard.NotNull(setupSteps, "setupSteps");

            // ToDictionary throws ArgumentException if two controllers report the same Step, so
            // each step may appear only once.
            this.setupSteps = setupSteps.ToDictionary(x => x.Step, y => y);
        }

        public ISetupStepViewController this[SetupStep step]
        {
            get
            {
                if (!this.setupSteps.ContainsKey(step))
                {
                    // Steps absent from the list passed to the constructor are rejected, not
                    // returned as null.
                    throw new ArgumentException("Undefined setup step");
                }

                return this.setupSteps[step];
            }
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return this.setupSteps.Count();
        }

        public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // A row number maps to the dictionary's enumeration order. Each call builds a new
            // SetupStepInfo rather than reusing one.
            var element = this.setupSteps.ElementAt((int)row);
            return new SetupStepInfo(element.Key, element.Value.StepTitle);
        }
    }
}
