/*
 * Declares an attribute whose named properties describe an item state: three plain flags plus
 * several optional values. Each optional value is kept in a nullable field, so an unassigned
 * property can be told apart from one set to false or to the enum's zero value. The matching Has
 * property reports whether a value was assigned, while the value getter falls back to false or to
 * the zero value.
 */
using System;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items.StateMachine
{
    public class ItemStateAttribute : Attribute
    {
        /// <summary>
        /// These three flags have no Has counterpart, so leaving one unset looks the same as
        /// setting it to false.
        /// </summary>
        public bool IsFinal { get; set; }

        public bool IsActivityState { get; set; }

        public bool IsTransferState { get; set; }

        /// <summary>
        /// Null means the state says nothing about sync. If the attribute leaves it unset, NeedSync
        /// is false and HasNeedSync is false. If it sets NeedSync = false, NeedSync is false and
        /// HasNeedSync is true.
        /// </summary>
        private bool? needSync;
        public bool NeedSync
        {
            get { return needSync != null && needSync.Value; }
            set { needSync = value; }
        }
        public bool HasNeedSync { get { return needSync != null; } }

        private bool? notifyLinkedFolderShouldBeUnlinked;
        public bool NotifyLinkedFolderShouldBeUnlinked
        {
            get { return notifyLinkedFolderShouldBeUnlinked != null && notifyLinkedFolderShouldBeUnlinked.Value; }
            set { notifyLinkedFolderShouldBeUnlinked = value; }
        }
        public bool HasNotifyLinkedFolderShouldBeUnlinked { get { return notifyLinkedFolderShouldBeUnlinked != null; } }
        private bool? unsyncInProcess;
        public bool UnsyncInProcess
        {
            get { return unsyncInProcess != null && unsyncInProcess.Value; }
            set { unsyncInProcess = value; }
        }
        /// <summary>
        /// GetValueOrDefault gives the enum's zero value when nothing was assigned, so a zero
        /// result alone does not show that the state sets an issue type.
        /// </summary>
        private SyncIssueTypes? reportedSyncIssueType;
        public SyncIssueTypes ReportedSyncIssueType
        {
            get { return reportedSyncIssueType.GetValueOrDefault(); }
            set { reportedSyncIssueType = value; }
        }

        public bool HasReportedSyncIssueType { get { return reportedSyncIssueType != null; } }

        /// <summary>
        /// This is the presence check for UnsyncInProcess, declared further up.
        /// </summary>
        public bool HasUnsyncInProcess { get { return unsyncInProcess != null; } }

        /// <summary>
        /// The local and server deletable states are kept apart, and each has its own presence
        /// check.
        /// </summary>
        private ItemVersionDeletableState? localVersionDeletableState;
        public ItemVersionDeletableState LocalVersionDeletableState
        {
            get { return localVersionDeletableState.GetValueOrDefault(); }
            set { localVersionDeletableState = value; }
        }

        public bool HasLocalVersionDeletableState { get { return localVersionDeletableState != null; } }

        private ItemVersionDeletableState? serverVersionDeletableState;
        public ItemVersionDeletableState ServerVersionDeletableState
        {
            get { return serverVersionDeletableState.GetValueOrDefault(); }
            set { serverVersionDeletableState = value; }
        }

        public bool HasServerVersionDeletableState { get { return serverVersionDeletableState != null; } }

        private VersionProtectedFromDeletion? versionProtectedFromDeletion;
        public VersionProtectedFromDeletion ItemVersionProtectedFromDeletion {
            get { return versionProtectedFromDeletion.GetValueOrDefault(); }
            set { versionProtectedFromDeletion = value; }
        }

        public bool HasItemVersionProtectedFromDeletion { get { return versionProtectedFromDeletion != null; } }

        /// <summary>
        /// This follows the NeedSync pattern: the getter reads false when the value is unset.
        /// </summary>
        private bool? wasSynced;
        public bool HasWasSynced { get { return wasSynced != null; } }
        public bool WasSynced
        {
            get { return wasSynced != null && wasSynced.Value; }
            set { wasSynced = value; }
        }

        private bool? shouldBeRemoved;
        public bool HasShouldBeRemoved { get { return shouldBeRemoved != null; } }
        public bool ShouldBeRemoved
        {
            get { return shouldBeRemoved != null && shouldBeRemoved.Value; }
            set { shouldBeRemoved = value; }
        }
    }
}
