/*
 * Builds a new SetupStepListItemViewController for each row the table displays. It reads the row's
 * SetupStepInfo back from the table's own data source and keeps the latest controller per step.
 * SetActiveStep enables the item of one step and disables all others, but only among rows already
 * built. WillDisplayLastRow fires whenever the last row's view is built, and selection is refused.
 */
namespace Sync.Desktop.Mac
{
    using System;
    using System.Collections.Generic;

    using AppKit;
    using Foundation;

    using Sync.Common.Utils.Extensions;

    [Register("SetupStepsTableViewDelegate")]
    public class SetupStepsTableViewDelegate : NSTableViewDelegate
    {
        private Dictionary<SetupStep, SetupStepListItemViewController> items =
            new Dictionary<SetupStep, SetupStepListItemViewController>();

        public SetupStepsTableViewDelegate()
            : base()
        {
        }

        public event EventHandler WillDisplayLastRow;

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var value = (SetupStepInfo)tableView.DataSource.GetObjectValue(tableView, tableColumn, row);
            var stepItem = new SetupStepListItemViewController(value.StepTitle);

            // Assigning through the indexer replaces any earlier controller for the step, so only
            // the newest view of a redrawn row is reached by SetActiveStep.
            this.items[value.Step] = stepItem;

            // For a table of 3 steps, the event fires when row 2 is built, and again each time
            // that row is rebuilt.
            if (row == tableView.DataSource.GetRowCount(tableView) - 1)
            {
                this.RaiseEvent(this.WillDisplayLastRow);
            }

            return stepItem.View;
        }

        public void SetActiveStep(SetupStep activeStep)
        {
            // Throws if the row of that step has not been built yet.
            if (!this.items.ContainsKey(activeStep))
            {
                throw new ArgumentException("Step not found");
            }

            foreach (var o in this.items)
            {
                o.Value.SetEnabled(o.Key == activeStep);
            }
        }

        public override nfloat GetRowHeight(NSTableView tableView, nint row)
        {
            return 25;
        }

        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            return false;
        }

        public override bool SelectionShouldChange(NSTableView tableView)
        {
            return false;
        }

        /// <summary>
        /// Returning null proposes no selected rows, along with the two refusals above.
        /// </summary>
        public override NSIndexSet GetSelectionIndexes(NSTableView tableView, NSIndexSet proposedSelectionIndexes)
        {
            return null;
        }
    }
}
