/*
 * Announces that an item activity of a given type has started for a set of path mappings,
 * rejecting a null sequence.
 */
#region Usings

using System.Collections.Generic;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Activities;

#endregion

namespace Sync.Desktop.Core.Items.Events
{
    public sealed class ActivityStartedEventArgs : ItemManagerEventArgs
    {
		#region Constructors 

        public ActivityStartedEventArgs(
            ItemActivityType activityType, IEnumerable<PathMapping> itemPathMappings)
        {
            Guard.NotNull(itemPathMappings, "itemPathMappings");

            this.ActivityType = activityType;
            // Copies the sequence into a new list and wraps it read-only, so later changes to the
            // source don't show here and writes through the ICollection throw.
            this.ItemPathMappings = new List<PathMapping>(itemPathMappings).AsReadOnly();
        }

        #endregion

        #region Properties

        public ItemActivityType ActivityType { get; private set; }

        public ICollection<PathMapping> ItemPathMappings { get; private set; }

        #endregion
    }
}
