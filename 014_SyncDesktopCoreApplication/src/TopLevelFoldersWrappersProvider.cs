/*
 * Builds one wrapper for each syncable top-level folder under a given policy type. Each wrapper
 * pairs the folder name, a display name, the item manager's folder entry, and whether the policy's
 * folder rule set marks that folder as synced. The PC folder takes its display name from the item
 * manager's path mapping, and the other folders get theirs from the top-level folder resolver.
 */
using System.Linq;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Diagnostics;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Policies;
using Sync.Common.Entities.Policies;
using Sync.Common.Entities.Policies.Rules;

namespace Sync.Desktop.Core.Application
{
    public class TopLevelFoldersWrappersProvider : ITopLevelFoldersWrappersProvider
    {
        private readonly IPolicyManager policyManager;
        private readonly IItemManager itemManager;
        private readonly ITopLevelFolderResolver topLevelFolderResolver;

        /// <summary>
        /// The order of this array sets the order of the returned wrappers: seven entries, with PC
        /// first.
        /// </summary>
        private readonly TopLevelFoldersName[] syncableTopLevelFolders = new []
        {
            TopLevelFoldersName.PC,
            TopLevelFoldersName.Desktop,
            TopLevelFoldersName.Documents,
            TopLevelFoldersName.Downloads,
            TopLevelFoldersName.Music,
            TopLevelFoldersName.Pictures,
            TopLevelFoldersName.Videos,
        };

        public TopLevelFoldersWrappersProvider(
            IItemManager itemManager,
            IPolicyManager policyManager,
            ITopLevelFolderResolver topLevelFolderResolver)
        {
            this.itemManager = itemManager;
            this.policyManager = policyManager;
            this.topLevelFolderResolver = topLevelFolderResolver;
        }

        public TopLevelFolderWrapper[] GetSyncableTopLevelFolderWrappers(PolicyType policyType)
        {
            // Each folder goes through GetTopLevelFolderWrapper separately, so the policy is
            // looked up seven times per call.
            return this.syncableTopLevelFolders.Select(folder => this.GetTopLevelFolderWrapper(folder, policyType)).ToArray();
        }

        private TopLevelFolderWrapper GetTopLevelFolderWrapper(TopLevelFoldersName folder, PolicyType policyType)
        {
            // A fresh copy of the rule set is taken for each folder.
            FolderPolicyRuleSet ruleSet = this.policyManager.GetPolicy(policyType).GetFolderRuleSetCopy();
            // PC uses the name of its mapped local path, with no network check and no fallback
            // name.
            if (folder == TopLevelFoldersName.PC)
            {
                FolderDto toplevelFolder = this.itemManager.GetTopLevelFolder(TopLevelFoldersName.PC);
                return new TopLevelFolderWrapper(
                    TopLevelFoldersName.PC,
                    toplevelFolder.PathMapping.LocalPath.Name,
                    this.itemManager.GetTopLevelFolder(TopLevelFoldersName.PC),
                    ruleSet.IsFolderSynced(TopLevelFoldersName.PC.GetStringValue()));
            }
            // Other folders use the resolver's display name, which falls back to a fixed name when
            // their path is a network path.
            return new TopLevelFolderWrapper(
                folder,
                this.topLevelFolderResolver.GetTopLevelFolderDisplayName(folder),
                this.itemManager.GetTopLevelFolder(folder),
                ruleSet.IsFolderSynced(folder.GetStringValue()));
        }
    }
}
