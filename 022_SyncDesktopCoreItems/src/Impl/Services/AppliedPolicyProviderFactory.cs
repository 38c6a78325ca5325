/*
 * Creates applied policy providers by rule type; only folder policy rules are supported, and each
 * call builds a new folder provider from the stored item manager and top-level folder resolver.
 */
#region Usings

using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.Policies.Rules;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Policies.Impl;

#endregion

namespace Sync.Desktop.Core.Items.Impl.Services
{
    public class AppliedPolicyProviderFactory : IAppliedPolicyProviderFactory
    {
        private readonly IItemManager itemManager;
        private readonly ITopLevelFolderResolver topLevelFolderResolver;

        public AppliedPolicyProviderFactory(IItemManager itemManager, ITopLevelFolderResolver topLevelFolderResolver)
        {
            Guard.NotNull(itemManager, "itemManager");

            this.itemManager = itemManager;
            this.topLevelFolderResolver = topLevelFolderResolver;
        }

        #region IAppliedPolicyProviderFactory Methods

        public IAppliedPolicyProvider<T> GetAppliedPolicyProvider<T>() where T : PolicyRule
        {
            // Exact type match: a type derived from FolderPolicyRule does not match and falls
            // through to the exception.
            if (typeof(T) == typeof(FolderPolicyRule))
            {
                // T is exactly FolderPolicyRule in this branch, so the cast targets
                // IAppliedPolicyProvider<FolderPolicyRule>.
                return (IAppliedPolicyProvider<T>)new FoldersAppliedPolicyProvider(itemManager, topLevelFolderResolver);
            }

            throw new InvalidOperationException("Applied policy provider is not supported for this policy type");
        }

        #endregion
    }
}
