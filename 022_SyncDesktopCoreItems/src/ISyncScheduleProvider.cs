/*
 * Accepts a new schedule policy rule set, raises SyncScheduleChanged, and answers whether a
 * syncable item or a folder server path matches the policy.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Policies.Rules;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items
{
    public interface ISyncScheduleProvider
    {
        event EventHandler<SyncScheduleChangedEventArgs> SyncScheduleChanged;

        void SetSchedulePolicy(SchedulePolicyRuleSet newSchedulePolicyRuleSet);
        bool DoesItemMatchPolicy(SyncableItem syncableItem);
        bool DoesFolderServerPathMatchPolicy(ServerPath serverPath);
    }
}
