using System;

namespace Sync.Desktop.Core.Common.SyncIssues
{
    /// <summary>
    /// Attribute used for mapping <see> <cref>SyncIssueTypes</cref> </see> to <see> <cref>SyncIssueCategory</cref> </see>.
    /// </summary>
    public class SyncIssueCategoryAttribute : Attribute
    {
        private SyncIssueCategory? syncIssueCategory;

        /// <summary>
        /// Gets or sets the <see> <cref>SyncIssueCategory</cref> </see> category assigned to some sync issue type.
        /// </summary>
        public SyncIssueCategory Category
        {
            get { return syncIssueCategory.GetValueOrDefault(); }
            set { syncIssueCategory = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether type has affected item.
        /// </summary>
        public bool HasAffectedItem
        {
            get;
            set;
        }
    }
}
