/*
 * Carries the new enabled state of a setup step's Next action.
 */
using System;

namespace Sync.Desktop.Mac
{
    public class NextEnabledChangedEventArgs : EventArgs 
    {
        public NextEnabledChangedEventArgs(bool newValue)
        {
            NewValue = newValue;
        }

        public bool NewValue { get; private set; }
    }
}
