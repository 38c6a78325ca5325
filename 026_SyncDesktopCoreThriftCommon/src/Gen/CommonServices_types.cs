/*
 * Defines the integer-valued enumerations used by the Thrift code in this namespace: kinds of sync
 * issue, named top-level folders, web commands, and the access level and user restriction of a
 * weblink. Thrift sends enum fields as 32-bit integers, so both ends of a connection must agree on
 * the explicit numbers here, not on the member names or their order. None of these types hold
 * state or behaviour.
 */
using Thrift;
using Thrift.Collections;
using Thrift.Protocol;
using Thrift.Transport;

namespace Sync.Desktop.Core.Thrift.Common.Gen
{
  /// <summary>
  /// Values run from 1 through 51 with no gaps. No member is 0, so default(SyncIssueTypes) is an
  /// unnamed value, and NoIssue is 1.
  /// </summary>
  public enum SyncIssueTypes
  {
    NoIssue = 1,
    ConflictedCopyCreatedForFolder = 2,
    ConflictedCopyCreatedForFile = 3,
    UnicodeConflictedCopyCreatedForFolder = 4,
    UnicodeConflictedCopyCreatedForFile = 5,
    InvalidPermissionsForFolder = 6,
    CannotDownloadNewVersionAsFileLocked = 7,
    InvalidShareMarker = 8,
    ConflictCopyCreatedViaBeNameResolution = 9,
    CannotDeleteLocallyViaContent = 10,
    CannotDeleteLocallyViaFileSystem = 11,
    UploadFailedViaSpoolFilesAccessDenied = 12,
    FailedToIndexLocalFolderViaAccessRules = 13,
    TooManyItemsTracked = 14,
    PolicyAcceptanceFailed = 15,
    OutlookPluginFailedToRescanOutbox = 16,
    CannotAccessSpoolFile = 17,
    AncestorRenamed = 18,
    ItemRenamed = 19,
    AntivirusCanNotChangeLocalFile = 20,
    CouldNotVerifyReadPermissionForSubfolder = 21,
    CutPasteNameConflictUnicodeDiffs = 22,
    ErrorDeletingPhysicalFile = 23,
    FileNameConflict = 24,
    FolderNameConflict = 25,
    FileRenamedUnicodeEquivalentNameDuplicate = 26,
    FolderRenamedUnicodeEquivalentNameDuplicate = 27,
    FileSystemPermissions = 28,
    IFileExtensifyDoesNotVoteFile = 29,
    InvalidShareMarkerDetected = 30,
    ItemDownloadError = 31,
    ItemMaxDownloadAttemptsReached = 32,
    ItemUploadError = 33,
    ItemMaxUploadAttemptsError = 34,
    LargeNumberOfItemsCreated = 35,
    LocalContentProtected = 36,
    LocalErrorFileAccessDenied = 37,
    LocalErrorFileHashCannotBeCalculated = 38,
    LocalItemNameConflict = 39,
    LocalUnicodeEquivalentFileNameConflict = 40,
    LocalUnicodeEquivalentFolderNameConflict = 41,
    LockedFiles = 42,
    MaxNumberOfItemsHasBeenExceeded = 43,
    NameClash = 44,
    NoReadPermissionsForFolder = 45,
    NonSyncedContent = 46,
    OutlookFailedToConnectToExchange = 47,
    ShareNameConflict = 48,
    SharedFolderDownloadedAsCopy = 49,
    SpoolFilesAccess = 50,
    UploadFileError = 51,
  }

  /// <summary>
  /// Values start at 1 with no zero member, so default(TopLevelFoldersName) has no name.
  /// </summary>
  public enum TopLevelFoldersName
  {
    FileSync = 1,
    Desktop = 2,
    Documents = 3,
    Attachments = 4,
    Downloads = 5,
    Music = 6,
    Pictures = 7,
    Videos = 8,
    Photos = 9,
    Links = 10,
    Shares = 11,
    /// <summary>
    /// No member has the value 12, so casting 12 gives an unnamed value and Enum.IsDefined returns
    /// false for it.
    /// </summary>
    Keys = 13,
    Trash = 14,
    Bin = 15,
    Cache = 16,
    Conflicts = 17,
    Mine = 18,
    Misc = 19,
    Received = 20,
    MyFirstFolder = 21,
    Favorites = 22,
    /// <summary>
    /// Favorites (22) and Favourites (23) are separate values, so a check for one does not match
    /// the other.
    /// </summary>
    Favourites = 23,
    UserProfile = 24,
    SystemDrive = 25,
    RootDrive = 26,
    MyDocuments = 27,
    MyDesktop = 28,
    MyDownloads = 29,
    Attics = 30,
    MyGallery = 31,
    MyMusic = 32,
    MyVideos = 33,
    LinkedAccounts = 34,
    Home = 35,
    Public = 36,
    OtherUsers = 37,
    Archive = 38,
    MyFiles = 39,
    SharedLibraries = 40,
    SharedRecycleBin = 41,
    RecycleBin = 42,
    Notifications = 43,
    AccessRequestComments = 44,
    AccessRequestNotVerified = 45,
    AccessRequestV2 = 46,
    AccessRequestArchive = 47,
  }

  /// <summary>
  /// Values run from 1 through 9 with no zero member, so default(WebCommand) has no name.
  /// </summary>
  public enum WebCommand
  {
    ShowHelp = 1,
    ShowEula = 2,
    ShowOpenSourceNotice = 3,
    ShowPrivacyPolicy = 4,
    ShowFileServerSyncHelp = 5,
    Help = 6,
    EndUserLicenseAgreement = 7,
    OpenSourceNotice = 8,
    PrivacyPolicy = 9,
  }

  /// <summary>
  /// The level of a weblink, controlling what operations web users are permitted.
  /// </summary>
  public enum WeblinkLevel
  {
    /// <summary>
    /// Read is 0, so default(WeblinkLevel) and any zeroed field of this type equal Read.
    /// </summary>
    Read = 0,
    Write = 1,
    Preview = 2,
    WriteOnly = 3,
  }

  /// <summary>
  /// Restricts the users that are permitted to see the web link and perform operations via this link.
  /// </summary>
  public enum WeblinkUserRestriction
  {
    /// <summary>
    /// None is 0, so default(WeblinkUserRestriction) and any zeroed field of this type equal None.
    /// </summary>
    None = 0,
    Registered = 1,
    SameOrganization = 2,
  }

}
