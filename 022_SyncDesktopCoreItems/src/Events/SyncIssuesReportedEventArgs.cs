/*
 * Reports a sync issue of a given type together with information about the affected item. Neither
 * value is checked for null.
 */
#region Usings

using Sync.Desktop.Core.Common.SyncIssues;

#endregion

namespace Sync.Desktop.Core.Items.Events
{
    public class SyncIssuesReportedEventArgs : ItemManagerEventArgs
    {
        #region Constructors

        public SyncIssuesReportedEventArgs( SyncIssueTypes type, AffectedItemInfo affectedItem)
        {
            IssueType = type;
            AffectedItem = affectedItem;
        }

        #endregion

        #region Properties

        public SyncIssueTypes IssueType { get; private set; }

        public AffectedItemInfo AffectedItem { get; private set; }

        #endregion
    }
}
