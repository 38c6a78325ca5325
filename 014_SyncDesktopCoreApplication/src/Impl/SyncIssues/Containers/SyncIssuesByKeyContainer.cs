/*
 * Groups sync issues under a key that a subclass derives from the affected item; the subclass also
 * defines which items are tracked and how keys nest. Reporting an issue clears that key's
 * repeated-category entries before adding it. For unitable types, the issue is kept only at the
 * highest key: it is dropped under any stored ancestor and stripped from stored descendants.
 * Removal works by exact key, by key and descendants, by repeated category, or by one fixed issue
 * type after a successful operation.
 */
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.SyncIssues;

namespace Sync.Desktop.Core.Application.Impl.SyncIssues.Containers
{
    public abstract class SyncIssuesByKeyContainer<T> : ISyncIssuesContainer
        where T : class
    {
        private readonly Dictionary<T, List<SyncIssueInfo>> issues = new Dictionary<T, List<SyncIssueInfo>>();

        protected abstract bool ShouldTrackIssue(AffectedItemInfo itemInfo);

        protected abstract T GetKey(AffectedItemInfo issue);

        protected abstract bool IsDescendant(T ancestor, T descendant);

        protected abstract bool IsDescendantOrEqual(T ancestor, T descendant);

        public void ReportSyncIssue(SyncIssueInfo issue)
        {
            if (ShouldTrackIssue(issue.AffectedItem) == false)
                return;

            var key = GetKey(issue.AffectedItem);
            if (key == null)
                return;

            // Any stored ancestor key suppresses the issue, whatever issues that ancestor holds.
            // For example, with P stored and IsDescendant(P, C) true, a unitable issue for C is
            // discarded.
            if (ShouldUniteIssuesOfType(issue.IssueType) && AncestorAdded(key))
                return;

            RemoveDecsendantsForKeyAndIssueType(key, issue.IssueType);
            if (issues.ContainsKey(key) == false)
                issues.Add(key, new List<SyncIssueInfo>());

            // Passing cleanup: false keeps the list ensured above even if it empties, so the Add
            // below cannot hit a missing key.
            TryRemoveRepeatedIssuesForItem(issue.AffectedItem, cleanup: false);
            issues[key].Add(issue);
        }

        public List<SyncIssueInfo> GetStoredIssues()
        {
            return issues.Values.SelectMany(v => v).ToList();
        }

        public void TryRemoveIssuesForItem(AffectedItemInfo itemInfo)
        {
            var key = GetKey(itemInfo);
            if (key != null && issues.ContainsKey(key))
                issues.Remove(key);
        }

        public void TryRemoveIssueForItemAndDescendants(AffectedItemInfo itemInfo)
        {
            var toDelete = GetKey(itemInfo);
            // ToArray snapshots the matching keys, because removing entries while enumerating Keys
            // would throw.
            if (toDelete != null)
                issues.Keys.Where(key => IsDescendantOrEqual(toDelete, key)).ToArray().ForEach(k => issues.Remove(k));
        }

        public void TryRemoveRepeatedIssuesForItem(AffectedItemInfo itemInfo, bool cleanup = true)
        {
            var key = GetKey(itemInfo);
            if (key != null && issues.ContainsKey(key))
            {
                issues[key].RemoveAll(x => x.IssueCategory == SyncIssueCategory.RepeatedIssues);
                if (cleanup && issues[key].Count == 0)
                    issues.Remove(key);
            }
        }

        /// <summary>
        /// Returns true only when the key's list empties and the key is removed. For example, if a
        /// key holds types X and Y, a success for X returns false and a later success for Y returns
        /// true.
        /// </summary>
        public bool TryRemoveSyncIssueInfoOnSyncOperationSuccess(SyncOperationSuccessInfo successInfo)
        {
            if (ShouldTrackIssue(successInfo.AffectedItemInfo) == false)
                return false;

            var key = GetKey(successInfo.AffectedItemInfo);

            if (key != null && issues.ContainsKey(key))
            {
                issues[key].RemoveAll(x => x.IssueType == successInfo.IssueTypePossiblyFixed);
                if (issues[key].Count == 0)
                {
                    issues.Remove(key);
                    return true;
                }
            }

            return false;
        }

        private static bool ShouldUniteIssuesOfType(SyncIssueTypes issueType)
        {
            return issueType.IsOneOf(SyncIssueTypes.AntivirusCanNotChangeLocalFile);
        }

        private bool AncestorAdded(T key)
        {
            return issues.Keys.Any(k => IsDescendant(k, key));
        }

        private void RemoveDecsendantsForKeyAndIssueType(T keyToDelete, SyncIssueTypes type)
        {
            if (ShouldUniteIssuesOfType(type) == false)
                return;

            foreach (var key in issues.Keys.Where(key => IsDescendant(keyToDelete, key)).ToArray())
            {
                issues[key].RemoveAll(k => k.IssueType == type);
                if (issues[key].Count == 0)
                    issues.Remove(key);
            }
        }
    }
}
