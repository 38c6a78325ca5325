/*
 * Holds the current schedule rule set. SetSchedulePolicy replaces the set as a whole and raises
 * SyncScheduleChanged, and DoesItemMatchPolicy reads it once per call. The folder-path check wraps
 * a bare server path as a folder item and runs the same test.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using System;
    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Entities.Policies.Rules;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Configuration;
    using Sync.Desktop.Core.Items.Impl.Entities;

    /// <summary>
    /// Applies the schedule policy to items: an item that a rule of the policy covers (by its file extension, else by a
    /// path filter) with an empty schedule does not match the policy; an item no rule covers does.
    /// </summary>
    public sealed class SyncScheduleProvider : ISyncScheduleProvider
    {
        /// <summary>
        /// Volatile so that a set replaced on one thread is seen by readers on others; it starts
        /// empty, and under an empty set every item matches.
        /// </summary>
        private volatile SchedulePolicyRuleSet schedulePolicyRuleSet = new SchedulePolicyRuleSet();

        public event EventHandler<SyncScheduleChangedEventArgs> SyncScheduleChanged;

        public void SetSchedulePolicy(SchedulePolicyRuleSet newSchedulePolicyRuleSet)
        {
            Guard.NotNull(newSchedulePolicyRuleSet, "newSchedulePolicyRuleSet");

            schedulePolicyRuleSet = newSchedulePolicyRuleSet;
            this.RaiseEvent(SyncScheduleChanged, new SyncScheduleChangedEventArgs());
        }

        public bool DoesItemMatchPolicy(SyncableItem syncableItem)
        {
            Guard.NotNull(syncableItem, "syncableItem");

            var path = syncableItem.EffectiveServerPath ?? syncableItem.PathMapping.ServerPath;
            var isFolder = syncableItem.ItemType == FileSystemEntryType.Folder;
            // A local copy keeps the whole check on one rule set even if SetSchedulePolicy swaps
            // it part-way.
            var ruleSet = schedulePolicyRuleSet;
            if (ruleSet.IsEmpty || path == null)
            {
                return true;
            }

            string[] schedule = null;
            // For a file named "report.PDF", GetExtension gives ".PDF" and TrimStart leaves "PDF";
            // folders, and names without an extension, give an empty string and skip the extension
            // lookup.
            var extension = isFolder ? string.Empty : System.IO.Path.GetExtension(path.Name).TrimStart('.');
            if (extension.Length > 0)
            {
                schedule = ruleSet.GetEffectiveScheduleForExtension(extension);
            }

            schedule = schedule ?? ruleSet.GetEffectiveScheduleForPathFilters(path, isFolder);
            // A null schedule (no rule covers the item) matches, an empty array does not, and any
            // non-empty schedule matches.
            return schedule == null || schedule.Length > 0;
        }

        public bool DoesFolderServerPathMatchPolicy(ServerPath serverPath)
        {
            Guard.NotNull(serverPath, "serverPath");

            // The same path is used as the effective server path, and the local path is left null.
            return DoesItemMatchPolicy(new SyncableItem(new PathMapping(serverPath, null), serverPath, FileSystemEntryType.Folder));
        }
    }
}
