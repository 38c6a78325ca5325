/*
 * Creates the policy rule set applier that matches a rule type, and gives each applier only the
 * injected services it uses. Folder rules get the top-level folder resolver, mapping validator,
 * item manager and sync issues tracking service; schedule rules get the schedule provider and item
 * manager.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using System;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.Policies.Rules;
    using Sync.Desktop.Core.Common.SyncIssues;
    using Sync.Desktop.Core.Policies.Impl;

    public class PolicyRuleSetApplierFactory : IPolicyRuleSetApplierFactory
    {
        #region Fields

        private readonly IItemManager itemManager;

        private readonly IMappingValidator mappingValidator;

        private readonly ISyncScheduleProvider syncScheduleProvider;

        private readonly ISyncIssuesTrackingService syncIssuesTrackingService;

        private readonly ITopLevelFolderResolver topLevelFolderResolver;

        #endregion

        #region Constructors and Destructors

        public PolicyRuleSetApplierFactory(IItemManager itemManager, IMappingValidator mappingValidator, ITopLevelFolderResolver topLevelFolderResolver, ISyncScheduleProvider syncScheduleProvider, ISyncIssuesTrackingService syncIssuesTrackingService)
        {
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(mappingValidator, "mappingValidator");
            Guard.NotNull(topLevelFolderResolver, "topLevelFolderResolver");
            Guard.NotNull(syncScheduleProvider, "syncScheduleProvider");
            Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");

            this.itemManager = itemManager;
            this.mappingValidator = mappingValidator;
            this.topLevelFolderResolver = topLevelFolderResolver;
            this.syncScheduleProvider = syncScheduleProvider;
            this.syncIssuesTrackingService = syncIssuesTrackingService;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The type test uses exact equality, so only FolderPolicyRule and SchedulePolicyRule
        /// themselves are matched; a subclass of either, or any other rule type, ends in
        /// InvalidOperationException. The cast to IPolicyRuleSetApplier&lt;T&gt; relies on T being
        /// exactly the tested type. A new applier is built on every call. The method is virtual, so
        /// a subclass can change the selection.
        /// </summary>
        public virtual IPolicyRuleSetApplier<T> CreatePolicyRuleSetApplier<T>() where T : PolicyRule
        {
            if (typeof(T) == typeof(FolderPolicyRule))
            {
                return (IPolicyRuleSetApplier<T>)new FolderPolicyRuleSetApplier(this.topLevelFolderResolver, this.mappingValidator, this.itemManager, this.syncIssuesTrackingService);
            }

            if (typeof(T) == typeof(SchedulePolicyRule))
            {
                return (IPolicyRuleSetApplier<T>)new SchedulePolicyRuleSetApplier(this.syncScheduleProvider, this.itemManager);
            }

            throw new InvalidOperationException();
        }

        #endregion
    }
}
