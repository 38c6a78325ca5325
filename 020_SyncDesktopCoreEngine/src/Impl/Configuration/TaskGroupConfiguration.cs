/*
 * Describes one scheduler task group as a fixed ID and a changeable concurrency cap; the
 * parameterless constructor gives a new random ID and a cap of one.
 */
using System;

namespace Sync.Desktop.Core.Engine.Impl.Configuration
{
    internal sealed class TaskGroupConfiguration
    {
        public TaskGroupConfiguration() : this(Guid.NewGuid(), 1) { }

        public TaskGroupConfiguration(Guid groupId, int maxConcurrentTaskCount)
        {
            ID = groupId;
            MaxConcurrentTaskCount = maxConcurrentTaskCount;
        }

        public Guid ID { get; }

        public int MaxConcurrentTaskCount { get; set; }
    }
}
