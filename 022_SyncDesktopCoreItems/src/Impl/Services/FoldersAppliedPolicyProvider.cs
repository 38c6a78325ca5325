/*
 * Builds the folder policy rule set that says which top-level folders are currently synced. The
 * Home rule is always on. Each of the six other listed top-level folders is on only when some
 * mapping from the item manager has a server path equal to that folder's resolved server path. The
 * per-folder rules come from a lazy iterator, so the mappings are read once per call, when
 * AddRange starts consuming the sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Policies.Rules;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Policies.Impl;

namespace Sync.Desktop.Core.Items.Impl.Services
{
    public class FoldersAppliedPolicyProvider : IAppliedPolicyProvider<FolderPolicyRule>
    {
        private readonly IItemManager itemManager;
        private readonly ITopLevelFolderResolver topLevelFolderResolver;

        public FoldersAppliedPolicyProvider(IItemManager itemManager, ITopLevelFolderResolver topLevelFolderResolver)
        {
            Guard.NotNull(itemManager, "itemManager");

            this.itemManager = itemManager;
            this.topLevelFolderResolver = topLevelFolderResolver;
        }

        public IRuleSet<FolderPolicyRule> GetCurrentlyAppliedPolicyRuleSet()
        {
            // Home is added first and unconditionally, so the rule set always holds at least this
            // one enabled rule, even when the other folders have no mappings.
            var rules = new List<FolderPolicyRule>
            {
                /* Root folder is always included and cannot be turned off. */
                new FolderPolicyRule(TopLevelFoldersName.Home.GetStringValue(), true)
            };

            rules.AddRange(GetAppliedTopLevelFolderPolicyRules(
                TopLevelFoldersName.Desktop,
                TopLevelFoldersName.Downloads,
                TopLevelFoldersName.Music,
                TopLevelFoldersName.Pictures,
                TopLevelFoldersName.Public,
                TopLevelFoldersName.Videos
                ));

            return new FolderPolicyRuleSet(rules);
        }

        private IEnumerable<FolderPolicyRule> GetAppliedTopLevelFolderPolicyRules(params TopLevelFoldersName[] folders)
        {
            // An iterator body runs only on the first MoveNext, so this fetch happens during
            // AddRange, once for all six folders.
            MappingDto[] mappings = this.itemManager.GetMappings();
            foreach (TopLevelFoldersName folderName in folders)
            {
                ServerPath serverPath = topLevelFolderResolver.GetToplevelFolderServerPath(folderName);
                // For example, if the only mapping points at the Pictures server path, Pictures
                // gets true and Desktop, Downloads, Music, Public and Videos get false.
                yield return new FolderPolicyRule(folderName.GetStringValue(), mappings.Any(m => m.ServerPath == serverPath));
            }
        }
    }
}
