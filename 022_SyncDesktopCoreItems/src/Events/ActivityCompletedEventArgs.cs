/*
 * Carries the result of a finished item activity to item manager subscribers: whether any activity
 * failed, the activity's state and type, and the path mappings involved. All values are set once
 * in the constructor, and a null mapping list is rejected.
 */
#region Usings

using System.Collections.Generic;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Activities;

#endregion

namespace Sync.Desktop.Core.Items.Events
{
    public class ActivityCompletedEventArgs : ItemManagerEventArgs
    {
        #region Constructors

        public ActivityCompletedEventArgs(bool hasFailedActivities, ItemActivityState activityState, 
            ItemActivityType activityType, List<PathMapping> itemPathMappings)
        {
            Guard.NotNull(itemPathMappings, "itemPathMappings");

            this.HasFailedActivities = hasFailedActivities;
            this.ActivityState = activityState;
            this.ActivityType = activityType;
            this.ItemPathMappings = itemPathMappings;
        }

        #endregion

        #region Properties

        public bool HasFailedActivities { get; private set; }

        public ItemActivityState ActivityState { get; private set; }

        public ItemActivityType ActivityType { get; private set; }

        /// <summary>
        /// The caller's list is stored as given, not copied, so later changes the caller makes to
        /// it are visible through this property.
        /// </summary>
        public List<PathMapping> ItemPathMappings { get; private set; }

        #endregion
    }
}
