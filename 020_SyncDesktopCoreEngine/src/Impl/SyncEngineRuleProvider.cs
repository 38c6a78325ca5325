/*
 * Maps each item state that needs sync-engine action to the rule object that handles it. There are
 * 22 entries, one per state, and states left out have no rule in the result.
 */
using System.Collections.Generic;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Desktop.Core.Engine.Impl.Rules;
using Sync.Desktop.Core.Engine.Impl.Rules.Local;
using Sync.Desktop.Core.Engine.Impl.Rules.Server;

namespace Sync.Desktop.Core.Engine.Impl
{
    /// <summary>
    /// Holds no state, so every call builds its table from scratch.
    /// </summary>
    public sealed class SyncEngineRuleProvider : ISyncEngineRuleProvider
    {
        /// <summary>
        /// Returns a list of tuple on state machine state and engine rules
        /// </summary>
        public IDictionary<ItemState, SyncEngineRule> GetRules()
        {
            // Each call creates new rule instances, so callers never share rule objects across
            // calls. The collection initializer calls Add, so listing a state twice throws
            // ArgumentException when GetRules runs rather than silently replacing the rule. Every
            // key is a VirtualFileItemState value cast to ItemState, so lookups must use the same
            // cast values. For example, an item in LocalHashCalculationRequired is handled by
            // ComputeFileHashRule.
            var rules = new Dictionary<ItemState, SyncEngineRule>
                       {
                           { (ItemState)VirtualFileItemState.LocalFolderCreateRequired, new CreateLocalFolderRule() },
                           { (ItemState)VirtualFileItemState.ServerFolderCreateRequired, new CreateServerFolderRule() },                          
                           { (ItemState)VirtualFileItemState.ServerDeleteRequired, new DeleteServerItemsRule() },
                           { (ItemState)VirtualFileItemState.LocalDeleteRequired, new DeleteLocalItemsRule() },          
                           { (ItemState)VirtualFileItemState.LocalFileDownloadRequired, new DownloadFileRule() },
                           { (ItemState)VirtualFileItemState.ServerFileUploadRequired, new UploadFileRule() },
                           { (ItemState)VirtualFileItemState.LocalMapLinkedFolderRequired, new MapLinkedFolderRule() },  
                           { (ItemState)VirtualFileItemState.LocalUnmapLinkedFolderRequired, new UnmapLinkedFolderRule() },  
                           { (ItemState)VirtualFileItemState.ServerUnlinkLinkedFolderRequired, new UnlinkFolderRule() },
                           { (ItemState)VirtualFileItemState.LocalUnmapFolderRequired, new ForcedUnmapFolderRule() },  
                           { (ItemState)VirtualFileItemState.LocalOrServerNameConflict, new ResolveNameConflictRule() },    
                           { (ItemState)VirtualFileItemState.LocalUnicodeEquivalentNameConflict, new ResolveLocalUnicodeEquivalentNameConflictRule() },
                           { (ItemState)VirtualFileItemState.ServerUnicodeEquivalentNameConflict, new ResolveServerUnicodeEquivalentNameConflictRule() },
                           { (ItemState)VirtualFileItemState.ServerAlternateNameConflict, new ResolveServerAlternateNameConflictRule() },
                           { (ItemState)VirtualFileItemState.LocalNewVersionExists, new ResolveVersionConflictRule() },
                           { (ItemState)VirtualFileItemState.LocalHashCalculationRequired, new ComputeFileHashRule() },
                           { (ItemState)VirtualFileItemState.LocalMappingFolderPreparationRequired, new PrepareMappedFolderRule() },
                           { (ItemState)VirtualFileItemState.LocalUnmappingFolderCleanupRequired, new RemoveMappingRule() },
                           { (ItemState)VirtualFileItemState.LocalFileNameCanonicalizationRequired, new FixLocalPathRule() },
                           { (ItemState)VirtualFileItemState.ServerItemMoveRequired, new MoveServerItemRule() },
                           { (ItemState)VirtualFileItemState.LocalItemMoveRequired, new MoveLocalItemRule() },
                           { (ItemState)VirtualFileItemState.LocalFileSyncFailed, new UnsyncFilesWithProtectedLocalVersionFolderRule() }
                       };
            // The result is a mutable Dictionary exposed as IDictionary, and changes a caller
            // makes affect only its own copy.
            return rules;
        }
    }
}
