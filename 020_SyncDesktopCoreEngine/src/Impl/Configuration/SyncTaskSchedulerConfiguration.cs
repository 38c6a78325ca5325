/*
 * Holds the sync task scheduler's concurrency limits: a total cap plus groups of activity item
 * states that share a per-group cap. A nested builder opens groups with NewGroup, sets the current
 * group's cap, and maps item states to that group. Build copies the total cap and the
 * state-to-group map, but the group objects themselves are shared with the builder. At run time
 * GetGroupConfiguration resolves an item state to its group, and GroupIDs lists the distinct
 * groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl.Configuration
{
    internal sealed class SyncTaskSchedulerConfiguration
    {
        /// <summary>
        /// Several states can point at one group object, so the map holds one entry per state, not
        /// per group.
        /// </summary>
        private readonly Dictionary<ItemState, TaskGroupConfiguration> groupsByTaskItemState = new Dictionary<ItemState, TaskGroupConfiguration>();

        private SyncTaskSchedulerConfiguration()
        {
        }

        public sealed class SyncTaskSchedulerConfigurationBuilder
        {
            private readonly SyncTaskSchedulerConfiguration currentConfiguration = new SyncTaskSchedulerConfiguration();

            private TaskGroupConfiguration currentGroup;


            public SyncTaskSchedulerConfigurationBuilder SetMaxTotalConcurrentTaskCount(int count)
            {
                currentConfiguration.MaxTotalConcurrentTaskCount = count;
                return this;
            }

            /// <summary>
            /// Replaces the current group; later AddGroupItem calls attach states to the new one. A
            /// group that gets no states never appears in the configuration.
            /// </summary>
            public SyncTaskSchedulerConfigurationBuilder NewGroup()
            {
                currentGroup = new TaskGroupConfiguration();
                return this;
            }

            public SyncTaskSchedulerConfigurationBuilder SetMaxGroupConcurrentTaskCount(int count)
            {
                CheckCurrentGroup();

                currentGroup.MaxConcurrentTaskCount = count;
                return this;
            }

            public SyncTaskSchedulerConfigurationBuilder AddGroupItem(ItemState itemState)
            {
                CheckCurrentGroup();

                // Only activity states may be grouped; any other state throws before the map is
                // touched.
                if (!ItemStateHelper.GetAttributesOfItemState(itemState).IsActivityState)
                {
                    throw new InvalidOperationException(string.Format("Item state '{0}' is not an activity state.", itemState));
                }

                // Adding a state that is already mapped moves it to the current group, since the
                // map entry is overwritten.
                currentConfiguration.AddGroupItem(itemState, currentGroup);
                return this;
            }

            public SyncTaskSchedulerConfiguration Build()
            {
                // Changing a group's cap after Build still changes the built configuration,
                // because the copy holds the same group objects.
                return currentConfiguration.Clone();
            }


            private void CheckCurrentGroup()
            {
                if (currentGroup == null)
                    throw new InvalidOperationException("Current group has not been created yet.");
            }

        }


        public int MaxTotalConcurrentTaskCount { get; private set; }

        public IEnumerable<Guid> GroupIDs
        {
            // Distinct collapses states that share a group: states A and B in group 1 and C in
            // group 2 give two IDs.
            get { return groupsByTaskItemState.Values.Select(g => g.ID).Distinct(); }
        }


        public static SyncTaskSchedulerConfigurationBuilder CreateBuilder()
        {
            return new SyncTaskSchedulerConfigurationBuilder();
        }

        public TaskGroupConfiguration GetGroupConfiguration(ItemState itemState)
        {
            var configuration = groupsByTaskItemState.GetValueOrDefault(itemState);
            // A state with no group throws rather than returning null, so every state the
            // scheduler asks about must have been added.
            if (configuration == null)
            {
                throw new InvalidOperationException(string.Format("There is no group for state: {0}.", itemState));
            }

            return configuration;
        }


        private void AddGroupItem(ItemState itemState, TaskGroupConfiguration groupConfiguration)
        {
            groupsByTaskItemState[itemState] = groupConfiguration;
        }

        private SyncTaskSchedulerConfiguration Clone()
        {
            var configurationCopy =
                new SyncTaskSchedulerConfiguration { MaxTotalConcurrentTaskCount = this.MaxTotalConcurrentTaskCount };

            foreach (var groupItem in this.groupsByTaskItemState)
            {
                configurationCopy.AddGroupItem(groupItem.Key, groupItem.Value);
            }

            return configurationCopy;
        }
    }
}
