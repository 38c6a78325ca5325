/*
 * Pushes a schedule policy rule set to the sync schedule provider while the item manager is held
 * in ReadWrite mode. The hooks share state through fields: the validation hook stores the old and
 * new sets that the apply hook later reads, and the lock hook stores the handle that the unlock
 * hook disposes. The validation hook therefore has to run before the apply hook, and the lock hook
 * before the unlock hook.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using System;

    using NLog;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.Policies.Rules;
    using Sync.Desktop.Core.Common.Threading;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Policies.Impl;

    public class SchedulePolicyRuleSetApplier : PolicyRuleSetApplierBase<SchedulePolicyRule>
    {
        #region Static Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Fields

        private readonly IItemManager itemManager;

        private readonly ISyncScheduleProvider syncScheduleProvider;

        private IDisposable itemManagerLock;

        private SchedulePolicyRuleSet newRuleSet;

        private SchedulePolicyRuleSet oldRuleSet;

        #endregion

        #region Constructors and Destructors

        public SchedulePolicyRuleSetApplier(ISyncScheduleProvider syncScheduleProvider, IItemManager itemManager)
        {
            Guard.NotNull(syncScheduleProvider, "syncScheduleProvider");
            Guard.NotNull(itemManager, "itemManager");
            this.syncScheduleProvider = syncScheduleProvider;
            this.itemManager = itemManager;
        }

        #endregion

        #region Methods

        protected override void ApplyPolicyRuleSetInternal()
        {
            // Compares the two sets with the != operator; when they count as equal the provider is
            // left untouched and nothing is logged.
            if (this.oldRuleSet != this.newRuleSet)
            {
                Logger.Info("Applying a new scheduled policy rule set");
                this.syncScheduleProvider.SetSchedulePolicy(this.newRuleSet);
            }
        }

        protected override void ValidatePolicyRuleSetChangeInternal(IRuleSet<SchedulePolicyRule> oldPolicyRuleSet, IRuleSet<SchedulePolicyRule> newPolicyRuleSet)
        {
            // Both incoming rule sets are copied into new SchedulePolicyRuleSet objects, and the
            // stored copies are what the apply hook compares.
            this.oldRuleSet = new SchedulePolicyRuleSet(oldPolicyRuleSet.GetPolicyRules());
            this.newRuleSet = new SchedulePolicyRuleSet(newPolicyRuleSet.GetPolicyRules());
        }

        protected override void LockResources()
        {
            // Takes a ReadWrite lock on the item manager and keeps the handle until the unlock
            // hook.
            this.itemManagerLock = this.itemManager.AcquireLock(LockMode.ReadWrite);
        }

        protected override void UnlockResources()
        {
            // Disposing the stored handle releases the item manager lock. LockResources must have
            // run first, or the field is still null.
            this.itemManagerLock.Dispose();
        }

        #endregion
    }
}
