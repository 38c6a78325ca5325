/*
 * Lists the sync issue kinds with explicit values from 0 to 50. Every kind except NoIssue carries
 * a SyncIssueCategory attribute recording whether it has an affected item and whether it is
 * OneTime or Repeated. Of the 50 attributed kinds, 22 are OneTime and 28 are Repeated, and only
 * six have no affected item.
 */
namespace Sync.Desktop.Core.Common.SyncIssues
{
    public enum SyncIssueTypes
    {
        /// <summary>
        /// NoIssue has no SyncIssueCategory attribute, so an attribute lookup on it finds none.
        /// Because the values are explicit, reordering the members leaves every number unchanged.
        /// </summary>
        NoIssue = 0,
        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        ConflictedCopyCreatedForFolder = 1,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        ConflictedCopyCreatedForFile = 2,

        /// <summary>
        /// The Unicode variants 3 and 4 carry the same attribute settings as 1 and 2.
        /// </summary>
        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        UnicodeConflictedCopyCreatedForFolder = 3,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        UnicodeConflictedCopyCreatedForFile = 4,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        InvalidPermissionsForFolder = 5,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        CannotDownloadNewVersionAsFileLocked = 6,

        /// <summary>
        /// Separate from InvalidShareMarkerDetected, 29, despite the similar name; both are OneTime
        /// and have an affected item.
        /// </summary>
        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        InvalidShareMarker = 7,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        ConflictCopyCreatedViaBeNameResolution = 8,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        CannotDeleteLocallyViaContent = 9,

        /// <summary>
        /// CannotDeleteLocallyViaContent, 9, is OneTime, while this file-system variant is
        /// Repeated.
        /// </summary>
        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        CannotDeleteLocallyViaFileSystem = 10,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        UploadFailedViaSpoolFilesAccessDenied = 11,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        FailedToIndexLocalFolderViaAccessRules = 12,

        /// <summary>
        /// One of the six kinds without an affected item; the others are 14, 15, 34, 42 and 46.
        /// </summary>
        [SyncIssueCategory(HasAffectedItem = false, Category = SyncIssueCategory.Repeated)]
        TooManyItemsTracked = 13,

        /// <summary>
        /// The only OneTime kind without an affected item; every other kind without one is
        /// Repeated.
        /// </summary>
        [SyncIssueCategory(HasAffectedItem = false, Category = SyncIssueCategory.OneTime)]
        PolicyAcceptanceFailed = 14,

        [SyncIssueCategory(HasAffectedItem = false, Category = SyncIssueCategory.Repeated)]
        OutlookPluginFailedToRescanOutbox = 15,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        CannotAccessSpoolFile = 16,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        AncestorRenamed = 17,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        ItemRenamed = 18,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        AntivirusCanNotChangeLocalFile = 19,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        CouldNotVerifyReadPermissionForSubfolder = 20,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        CutPasteNameConflictUnicodeDiffs = 21,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        ErrorDeletingPhysicalFile = 22,

        /// <summary>
        /// FileNameConflict and FolderNameConflict share the same settings: OneTime, with an
        /// affected item.
        /// </summary>
        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        FileNameConflict = 23,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        FolderNameConflict = 24,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        FileRenamedUnicodeEquivalentNameDuplicate = 25,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        FolderRenamedUnicodeEquivalentNameDuplicate = 26,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        FileSystemPermissions = 27,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        IFileExtensifyDoesNotVoteFile = 28,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        InvalidShareMarkerDetected = 29,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        ItemDownloadError = 30,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        ItemMaxDownloadAttemptsReached = 31,

        /// <summary>
        /// ItemUploadError, 32, and UploadFileError, 50, are separate values with identical
        /// attribute settings.
        /// </summary>
        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        ItemUploadError = 32,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        ItemMaxUploadAttemptsError = 33,

        /// <summary>
        /// Like TooManyItemsTracked and MaxNumberOfItemsHasBeenExceeded, this is a Repeated kind
        /// without an affected item.
        /// </summary>
        [SyncIssueCategory(HasAffectedItem = false, Category = SyncIssueCategory.Repeated)]
        LargeNumberOfItemsCreated = 34,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        LocalContentProtected = 35,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        LocalErrorFileAccessDenied = 36,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        LocalErrorFileHashCannotBeCalculated = 37,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        LocalItemNameConflict = 38,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        LocalUnicodeEquivalentFileNameConflict = 39,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        LocalUnicodeEquivalentFolderNameConflict = 40,

        /// <summary>
        /// LockedFiles, 41, and CannotDownloadNewVersionAsFileLocked, 6, are both Repeated with an
        /// affected item but remain distinct values.
        /// </summary>
        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        LockedFiles = 41,

        [SyncIssueCategory(HasAffectedItem = false, Category = SyncIssueCategory.Repeated)]
        MaxNumberOfItemsHasBeenExceeded = 42,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        NameClash = 43,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        NoReadPermissionsForFolder = 44,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        NonSyncedContent = 45,

        [SyncIssueCategory(HasAffectedItem = false, Category = SyncIssueCategory.Repeated)]
        OutlookFailedToConnectToExchange = 46,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        ShareNameConflict = 47,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.OneTime)]
        SharedFolderDownloadedAsCopy = 48,

        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        SpoolFilesAccess = 49,

        /// <summary>
        /// The last value, 50; C# allows the trailing comma after it.
        /// </summary>
        [SyncIssueCategory(HasAffectedItem = true, Category = SyncIssueCategory.Repeated)]
        UploadFileError = 50,
    }
}
