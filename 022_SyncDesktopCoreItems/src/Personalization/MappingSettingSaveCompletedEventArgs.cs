/*
 * Event data listing the mapping settings that were added or updated and those that were removed.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Items.Personalization
{
    public sealed class MappingSettingSaveCompletedEventArgs : EventArgs
    {
        private readonly List<MappingSetting> addedOrUpdated;
        private readonly List<MappingSetting> removed;

        public MappingSettingSaveCompletedEventArgs(
            IEnumerable<MappingSetting> addedOrUpdated,
            IEnumerable<MappingSetting> removed)
        {
            Guard.NotNull(addedOrUpdated, "addedOrUpdated");
            Guard.NotNull(removed, "removed");

            // Copies each sequence into a private list, so it is enumerated once here and later
            // changes to the caller's collections don't reach listeners.
            this.addedOrUpdated = new List<MappingSetting>(addedOrUpdated);
            this.removed = new List<MappingSetting>(removed);
        }

        public IEnumerable<MappingSetting> AddedOrUpdated
        {
            get
            {
                // Returns a read-only view of the private list, so handlers can read it but not
                // change what other handlers see.
                return addedOrUpdated.AsReadOnly();
            }
        }

        public IEnumerable<MappingSetting> Removed
        {
            get
            {
                return removed.AsReadOnly();
            }
        }
    }
}
