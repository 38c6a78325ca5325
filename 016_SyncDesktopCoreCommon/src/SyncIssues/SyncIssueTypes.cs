namespace Sync.Desktop.Core.Common.SyncIssues
{
    public enum SyncIssueTypes
    {
        NoIssue = 0,
        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        ConflictedCopyCreatedForFolder = 1,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        ConflictedCopyCreatedForFile = 2,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        UnicodeConflictedCopyCreatedForFolder = 3,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        UnicodeConflictedCopyCreatedForFile = 4,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        InvalidPermissionsForFolder = 5,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        CannotDownloadNewVersionAsFileLocked = 6,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        InvalidShareMarker = 7,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        ConflictCopyCreatedViaBeNameResolution = 8,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        CannotDeleteLocallyViaContent = 9,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        CannotDeleteLocallyViaFileSystem = 10,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        UploadFailedViaSpoolFilesAccessDenied = 11,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        FailedToIndexLocalFolderViaAccessRules = 12,

        [SyncIssueCategory(HasAffectedItem = false, Category = SyncIssueCategory.Repeated)]
        TooManyItemsTracked = 13,

        [SyncIssueCategory(HasAffectedItem = false, Category = SyncIssueCategory.OneTime)]
        PolicyAcceptanceFailed = 14,

        [SyncIssueCategory(HasAffectedItem = false, Category = SyncIssueCategory.Repeated)]
        OutlookPluginFailedToRescanOutbox = 15,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        CannotAccessSpoolFile = 16,
    }
}
