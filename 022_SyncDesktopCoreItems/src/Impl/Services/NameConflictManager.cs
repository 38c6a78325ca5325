/*
 * Detects and clears naming collisions between items in the shared ItemMap, and decides whether a
 * conflict can be resolved manually or by merging into a mapping. UpdateNameConflicts always
 * checks for items sharing an effective server path. For items with a local path it also checks
 * for sibling collisions through alternate names and for names that are Unicode-equivalent but
 * differ by more than case. Each check sets or clears its own conflict flag on the items involved.
 * The Unicode check additionally picks one winner and can mark a loser's local version as
 * nonexistent. The two ShouldResolve/ShouldMerge queries only read the map and item states.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using System;
    using System.Linq;
    using System.Text;

    using NLog;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Configuration;
    using Sync.Desktop.Core.Items.Impl.Entities;
    using Sync.Desktop.Core.Items.StateMachine;

    internal sealed class NameConflictManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared index, queried here by effective server path, item ID, local path, alternate name
        /// and normalized local path.
        /// </summary>
        private readonly ItemMap map;

        public NameConflictManager(ItemMap map)
        {
            Guard.NotNull(map, nameof(map));
            this.map = map;
        }

        /// <summary>
        /// The alternate-name and Unicode checks dereference LocalPath, which is why they are
        /// skipped when it is null; the server-path check runs regardless.
        /// </summary>
        public void UpdateNameConflicts(IInternalItem item)
        {
            Guard.NotNull(item, nameof(item));
            this.DetectGeneralNameConflicts(item);

            if (item.LocalPath != null)
            {
                this.DetectAlternateNameConflict(item);
                this.DetectUnicodeEquivalentNameConflict(item);
            }
        }

        /// <summary>
        /// An unknown ID, or an item that is not in the ShouldResolveNameConflict state, returns
        /// false before the detailed rules run.
        /// </summary>
        public bool ShouldResolveNameConflict(Guid itemID)
        {
            var item = this.map.FindItem(itemID);
            return item != null && item.State == ItemState.ShouldResolveNameConflict && this.ShouldResolveNameConflict(item);
        }

        /// <summary>
        /// Rules are applied in order. Example with two items on one effective path: both exist
        /// locally, so the result is false; otherwise, if neither has a server version (or each is
        /// a linked folder due for unlinking), the result is false; otherwise, if the other item
        /// merges into a mapping or has a pending move, the result is false; else true.
        /// </summary>
        public bool ShouldResolveNameConflict(IInternalItem item)
        {
            var itemsWithConflict = this.map.GetItemsByEffectivePath(item.EffectiveServerPath).ToArray();

            if (itemsWithConflict.Count(i => i.LocalVersion.State == ItemVersionState.Exists) > 1)
            {
                // only local name conflicts are allowed
                return false;
            }

            if (itemsWithConflict.All(i => i.ServerVersion.State != ItemVersionState.Exists || ((i is ILinkedFolder) && i.State == ItemState.ShouldUnlink)))
            {
                // There are only local name conflicts. Manual resolving is not possible.
                return false;
            }

            if (itemsWithConflict.Length == 2)
            {
                // The item must be one of the two conflicting items, or Single throws.
                var other = itemsWithConflict.Single(i => i.ID != item.ID);
                if (this.ShouldMergeMapToResolveNameConflict(other))
                {
                    return false;
                }

                if (other.PendingMoveTo != null)
                {
                    // Item cannot be renamed until it was moved.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when a linked folder shares its effective path with exactly one other
        /// item and that item meets every condition below. The other item must be a plain folder
        /// that is sync-enabled, exists locally, and has no server version.
        /// </summary>
        public bool ShouldMergeMapToResolveNameConflict(IInternalItem item)
        {
            var linkedFolder = item as IInternalLinkedFolder;
            if (linkedFolder != null)
            {
                var itemsWithConflict = this.map.GetItemsByEffectivePath(item.EffectiveServerPath).ToArray();
                if (itemsWithConflict.Length == 2)
                {
                    var otherItem = itemsWithConflict.Single(i => i.ID != item.ID) as IFolder;
                    if (otherItem != null
                        && !(otherItem is ILinkedFolder)
                        && otherItem.ServerVersion.State == ItemVersionState.DoesNotExist
                        && linkedFolder.LocalVersion.State == ItemVersionState.Exists
                        && otherItem.IsSyncEnabled)
                    {
                        // Besides its own sync flag, the linked folder also qualifies when at
                        // least one server descendant still has sync enabled.
                        if (linkedFolder.IsSyncEnabled || !linkedFolder.AllServerDescendantsHaveSyncDisabled)
                        {
                            // Folder was merged into an exising mapping.
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Keyed on the effective server path. With two or more matches, every match is flagged.
        /// With exactly one match, that item's flag is cleared. With zero matches, nothing changes.
        /// </summary>
        private void DetectGeneralNameConflicts(IInternalItem sourceItem)
        {
            Guard.Assert(sourceItem != null, "sourceItem != null");
            Guard.Assert(sourceItem.EffectiveServerPath != null, "sourceItem.EffectiveServerPath != null");

            var serverPath = sourceItem.EffectiveServerPath;

            var itemsWithSameServerPath = this.map.GetItemsByEffectivePath(serverPath).ToArray();
            if (itemsWithSameServerPath.Length > 1)
            {
                // there is a name conflict; mark all items as "because we don't know which one is correct and will be deleted"
                itemsWithSameServerPath.ForEach(item => item.HasNameConflict = true);

                if (Logger.IsDebugEnabled)
                {
                    // The description is built only when debug logging is on, so the normal path
                    // pays only for the flag updates.
                    var builder = new StringBuilder(255);
                    builder.AppendLine().AppendFormat("  EffectiveServerPath Path: '{0}'.", serverPath).AppendLine().Append("  Conflicting Items:");
                    itemsWithSameServerPath.ForEach(item => builder.AppendLine().AppendFormat("    ID: '{0}'. Type: '{1}'. ServerPath: '{2}'.", item.ID.ToString().ToUpper(), item.GetType().Name, item.ServerPath));

                    Logger.Debug("Detected name conflict: {0}", builder);
                }
            }
            else if (itemsWithSameServerPath.Length == 1)
            {
                // if there is only on item per server path, we remove all possible name conflict information (if there are any)
                var item = itemsWithSameServerPath.First();
                if (item.HasNameConflict)
                {
                    item.HasNameConflict = false;

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Name conflict was resolved for '{0}'.", serverPath);
                    }
                }
            }
        }

        /// <summary>
        /// Collects siblings under the source's parent: the source itself, items stored at the path
        /// formed from the source's alternate name, and locally existing items whose alternate name
        /// equals the source's local path. Example: a sibling found at the alternate-name path
        /// gives a count of two, so both items are flagged.
        /// </summary>
        private void DetectAlternateNameConflict(IInternalItem sourceItem)
        {
            Guard.Assert(sourceItem != null, "sourceItem != null");

            if (sourceItem.ParentFolder == null)
            {
                // We cannot have alternate name conflicts in root folderer
                return;
            }

            var itemsWithAlternateNameConflict = new System.Collections.Generic.List<IInternalItem>();
            // An item that is not yet in the map can flag others but is never flagged itself. If
            // only one other item is then collected, it is that item's flag that gets cleared.
            if (this.map.FindItem(sourceItem.ID) != null)
            {
                // if we hav the source item inside the map, add it
                itemsWithAlternateNameConflict.Add(sourceItem);
            }

            if (sourceItem.LocalVersion.State == ItemVersionState.Exists && sourceItem.LocalVersion.Metadata.AlternateName != null)
            {
                // sourceItem is the long version
                itemsWithAlternateNameConflict.AddRange(
                    this.map.FindItems(sourceItem.LocalPath.Parent.Append(sourceItem.LocalVersion.Metadata.AlternateName))
                        .Where(c => c.ParentFolder != null && c.ParentFolder.ID == sourceItem.ParentFolder.ID));
            }

            itemsWithAlternateNameConflict.AddRange(
                this.map.GetItemsByAlternateName(sourceItem.LocalPath).Where(c => c.LocalVersionState == ItemVersionState.Exists && c.ParentFolder != null && c.ParentFolder.ID == sourceItem.ParentFolder.ID));

            // Two or more collected items are all flagged, exactly one has its flag cleared, and
            // none changes nothing.
            if (itemsWithAlternateNameConflict.Count > 1)
            {
                // there is an alternate name conflict; mark all items as "because we don't know which one is correct and will be deleted"
                foreach (var item in itemsWithAlternateNameConflict)
                {
                    item.HasAlternateNameConflict = true;
                }

                if (Logger.IsDebugEnabled)
                {
                    var builder = new StringBuilder(255);

                    builder.AppendLine()
                        .AppendFormat("  ID: '{0}'.", sourceItem.ID)
                        .AppendFormat(" Type: '{0}'.", sourceItem.GetType().Name)
                        .AppendFormat(
                            " Local Path: '{0}'. LV: {1}. Created: {2}.",
                            sourceItem.LocalPath,
                            sourceItem.LocalVersionState,
                            sourceItem.ServerVersion.State == ItemVersionState.Exists
                                ? sourceItem.ServerVersion.Metadata?.CreationDate
                                : sourceItem.LocalVersion.Metadata?.CreationDate);

                    builder.AppendLine().Append("  Conflicting Items:");

                    foreach (var it in itemsWithAlternateNameConflict)
                    {
                        builder.AppendLine()
                            .AppendFormat("    ID: '{0}'.", it.ID.ToString().ToUpper())
                            .AppendFormat(" Type: '{0}'.", it.GetType().Name)
                            .AppendFormat(
                                " Local Path: '{0}'. Created: {1}. AlternateName: {2}",
                                it.LocalPath,
                                it.LocalVersion.Metadata?.CreationDate,
                                it.LocalVersion.Metadata?.AlternateName);
                    }

                    Logger.Debug("Detected alternate name conflict: {0}", builder);
                }
            }
            else if (itemsWithAlternateNameConflict.Count == 1)
            {
                // if there is only on item per local path, we remove all possible name conflict information (if there are any)
                var item = itemsWithAlternateNameConflict.First();
                if (item.HasAlternateNameConflict)
                {
                    item.HasAlternateNameConflict = false;

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Alternate name conflict was resolved for '{0}'.", item.LocalPath);
                    }
                }
            }
        }

        private void DetectUnicodeEquivalentNameConflict(IInternalItem sourceItem)
        {
            Guard.Assert(sourceItem != null, "sourceItem != null");

            // Names that differ only by case are excluded here, so this check counts only items
            // whose normalized path matches while the names differ beyond case.
            var itemsWithUnicodeEquivalentNameConflict = this.map.GetItemsByNormalizedLocalPath(sourceItem.LocalPath).Where(x => !StringComparer.OrdinalIgnoreCase.Equals(x.LocalPath.Name, sourceItem.LocalPath.Name)).ToArray();
            if (itemsWithUnicodeEquivalentNameConflict.Length > 0)
            {
                // use highest entitled version to name safe (version exists), normalized form (C) and oldest creation version as deciding parameter
                var sortedConflictingItems = itemsWithUnicodeEquivalentNameConflict
                    .Append(sourceItem)
                    .OrderByDescending(x => x.LocalVersion.State == ItemVersionState.Exists ? 1 : 0)
                    .ThenByDescending(x => x.LocalPath.Name.IsNormalizedSafe(System.Text.NormalizationForm.FormC) ? 1 : 0)
                    .ThenBy(x => x.ServerVersion.State != ItemVersionState.Exists ? x.LocalVersion.Metadata?.CreationDate : x.ServerVersion.Metadata?.CreationDate).ToArray();

                var winningItem = sortedConflictingItems[0];
                var conflictingItemsExceptWinningItem = sortedConflictingItems.Skip(1).ToArray();

                // Cleared unconditionally, so an item that wins now loses any flag left over from
                // an earlier check.
                winningItem.HasUnicodeEquivalentNameConflict = false;

                foreach (var item in conflictingItemsExceptWinningItem)
                {
                    item.HasUnicodeEquivalentNameConflict = true;

                    // A loser loses its local version and its synced mark only when both it and
                    // the winner exist locally and their local paths compare equal. Otherwise the
                    // loser just keeps the flag.
                    if (winningItem.LocalVersion.State == ItemVersionState.Exists && item.LocalVersion.State == ItemVersionState.Exists && winningItem.LocalPath == item.LocalPath)
                    {
                        // Mark conflict item as not synced and as removed local version due to last-write-wins filesystem overwrite
                        item.MarkVersionAsNonexistent(ItemVersionType.Local);
                        item.WasSynced = false;
                    }
                }

                if (Logger.IsDebugEnabled)
                {
                    var builder = new StringBuilder(255);

                    builder.AppendLine()
                        .AppendFormat("  ID: '{0}'.", winningItem.ID)
                        .AppendFormat(" Type: '{0}'.", winningItem.GetType().Name)
                        .AppendFormat(
                            " Local Path: '{0}'. LV: {1}. NFC?: {2}. Created: {3}.",
                            winningItem.LocalPath,
                            winningItem.LocalVersionState,
                            winningItem.LocalPath.Name.IsNormalizedSafe(System.Text.NormalizationForm.FormC),
                            winningItem.ServerVersion.State == ItemVersionState.Exists
                                ? winningItem.ServerVersion.Metadata?.CreationDate
                                : winningItem.LocalVersion.Metadata?.CreationDate);

                    builder.AppendLine().Append("  Conflicting Items:");

                    foreach (var it in conflictingItemsExceptWinningItem)
                    {
                        builder.AppendLine()
                            .AppendFormat("    ID: '{0}'.", it.ID.ToString().ToUpper())
                            .AppendFormat(" Type: '{0}'.", it.GetType().Name)
                            .AppendFormat(
                                " Local Path: '{0}'. LV: {1}. NFC?: {2}. Created: {3}.",
                                it.LocalPath,
                                it.LocalVersionState,
                                it.LocalPath.Name.IsNormalizedSafe(System.Text.NormalizationForm.FormC),
                                it.ServerVersion.State == ItemVersionState.Exists ? it.ServerVersion.Metadata?.CreationDate : it.LocalVersion.Metadata?.CreationDate);
                    }

                    Logger.Debug("Detected unicode equivalent name conflict: {0}", builder);
                }
            }
            else
            {
                // There is no unicode equivalent conflict, check if this is the only item and remove HasUnicodeEquivalentNameConflict
                if (itemsWithUnicodeEquivalentNameConflict.Length == 0 && sourceItem.HasUnicodeEquivalentNameConflict)
                {
                    sourceItem.HasUnicodeEquivalentNameConflict = false;

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Unicode equivalent name conflict was resolved for '{0}'.", sourceItem.LocalPath);
                    }
                }
            }
        }
    }
}
