/*
 * Carries the item whose Completed event fired. By then the scheduler has already removed that
 * item from its list, so handlers should not expect it to be scheduled.
 */
namespace Sync.Desktop.Core.Common.Tasks {
    using System;
    
    using Sync.Common.Utils.Extensions;
    
    public class ScheduleItemCompletedEventArgs : EventArgs {
        #region Fields
        #endregion
        
        #region Constructors
        public ScheduleItemCompletedEventArgs (IScheduleItem scheduleItem) {
            ScheduleItem = scheduleItem;
        }
        #endregion
        
        #region Public Properties
        public IScheduleItem ScheduleItem {
            get;
            private set;
        }
        #endregion
    }
}
