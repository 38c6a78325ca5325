using Thrift;
using Thrift.Collections;
using Thrift.Protocol;
using Thrift.Transport;

namespace Sync.Desktop.Core.Thrift.Common.Gen
{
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
  }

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
  }

  public enum WebCommand
  {
    ShowHelp = 1,
    ShowEula = 2,
    ShowOpenSourceNotice = 3,
    ShowPrivacyPolicy = 4,
    ShowFileServerSyncHelp = 5,
  }

  /// <summary>
  /// The level of a weblink, controlling what operations web users are permitted.
  /// </summary>
  public enum WeblinkLevel
  {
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
    None = 0,
    Registered = 1,
    SameOrganization = 2,
  }

}
