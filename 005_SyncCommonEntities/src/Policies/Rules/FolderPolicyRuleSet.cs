using System;
using System.Collections.Generic;
using System.Linq;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Common.Utils.Collections;

namespace Sync.Common.Entities.Policies.Rules
{
    /// <summary>
    /// Folder policy rules keyed by relative path (case-insensitive; a later rule for a path replaces an earlier one).
    /// A folder that no rule names is not synced; the sync folder itself is always synced.
    /// </summary>
    public sealed class FolderPolicyRuleSet : IRuleSet<FolderPolicyRule>, IEquatable<FolderPolicyRuleSet>
    {
        private readonly Dictionary<string, bool> isSyncedByPath = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public FolderPolicyRuleSet(params FolderPolicyRule[] rules)
            : this((IEnumerable<FolderPolicyRule>)rules)
        {
        }

        public FolderPolicyRuleSet(IEnumerable<FolderPolicyRule> rules)
        {
            Guard.NotNull(rules, nameof(rules));

            foreach (var rule in rules)
            {
                isSyncedByPath[rule.RelativePath] = rule.IsSynced;
            }
        }

        public bool IsEmpty => isSyncedByPath.Count == 0;

        public static bool operator ==(FolderPolicyRuleSet left, FolderPolicyRuleSet right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FolderPolicyRuleSet left, FolderPolicyRuleSet right)
        {
            return !Equals(left, right);
        }

        public IEnumerable<FolderPolicyRule> GetPolicyRules()
        {
            return isSyncedByPath.Select(x => new FolderPolicyRule(x.Key, x.Value)).ToList();
        }

        public bool IsFolderSynced(string relativePath)
        {
            Guard.NotNullOrEmpty(relativePath, nameof(relativePath));

            bool isSynced;
            return relativePath == TopLevelFoldersName.FileSync.GetStringValue()
                || (isSyncedByPath.TryGetValue(relativePath, out isSynced) && isSynced);
        }

        public void SetFolderIsSynced(string relativePath, bool isSynced)
        {
            Guard.NotNullOrEmpty(relativePath, nameof(relativePath));

            isSyncedByPath[relativePath] = isSynced;
        }

        /// <summary>
        /// Returns the rule set without the rules that turn syncing off, which say the same as no rule, and without the sync
        /// folder's rule, which is always synced.
        /// </summary>
        public FolderPolicyRuleSet GetNormalizedRuleSet()
        {
            return new FolderPolicyRuleSet(GetPolicyRules().Where(rule => rule.IsSynced && !rule.RelativePath.Equals(TopLevelFoldersName.FileSync.GetStringValue(), StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Returns the rules that change this rule set into the specified one: one for each folder whose sync state differs.
        /// </summary>
        public FolderPolicyRuleSet GetTransformTo(FolderPolicyRuleSet target)
        {
            Guard.NotNull(target, nameof(target));

            return new FolderPolicyRuleSet(
                isSyncedByPath.Keys.Union(target.isSyncedByPath.Keys, StringComparer.OrdinalIgnoreCase)
                    .Where(path => IsFolderSynced(path) != target.IsFolderSynced(path))
                    .Select(path => new FolderPolicyRule(path, target.IsFolderSynced(path))));
        }

        public bool Equals(FolderPolicyRuleSet other)
        {
            return !ReferenceEquals(other, null) && DictionaryEqualityComparer.Equals(isSyncedByPath, other.isSyncedByPath);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FolderPolicyRuleSet);
        }

        public override int GetHashCode()
        {
            return DictionaryEqualityComparer.GetHashCode(isSyncedByPath);
        }

        public override string ToString()
        {
            return string.Join(", ", isSyncedByPath.Select(x => string.Format("{0}: {1}", x.Key, x.Value)));
        }
    }
}
