namespace Sync.Desktop.Core.Common.SyncIssues
{
    /// <summary>
    /// The <see cref="SyncIssueTypes"/> extension class.
    /// </summary>
    public static class SyncIssueTypesExtensions
    {
        /// <summary>
        /// Determines whether type has affected item.
        /// </summary>
        /// <param name="syncIssueTypes">The sync issue type.</param>
        /// <returns>True if type has affected item; otherwise false.</returns>
        public static bool HasAffectedItem(this SyncIssueTypes syncIssueTypes)
        {
            SyncIssueCategoryAttribute categoryAttribute =
                SyncIssueCategoryHelper.GetAttributeForSyncIssueType(syncIssueTypes);

            return categoryAttribute.HasAffectedItem;
        }
    }
}
