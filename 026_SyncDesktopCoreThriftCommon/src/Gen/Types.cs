/*
 * Defines the enumerations and constants that describe sync item states, share invitation answers,
 * login failures, mapped-folder validation results, policies, sharing, permissions, shell icons
 * and issue categories. None of these types has behavior; each is a set of named integer codes.
 * When a value of one of these enums is sent through Thrift, it is written as its integer, so the
 * numbers given here must match on every side that reads it. ServiceConstants adds fixed event
 * names and protocol version numbers.
 */
using Thrift;
using Thrift.Collections;
using Thrift.Protocol;
using Thrift.Transport;

namespace Sync.Desktop.Core.Thrift.Common.Gen
{
  /// <summary>
  /// Only two codes exist, 0 and 1, so a default-initialized field reads as Accept.
  /// </summary>
  public enum ShareInvitationProcessAction {
    Accept = 0,
    Ignore = 1
  }

  /// <summary>
  /// Values run from 0 to 75 with no gaps. A new state must take a new number rather than shift
  /// existing ones, or codes already sent or stored would decode as a different state.
  /// </summary>
  public enum ItemState {
    Initial = 0,
    NotSynced = 1,
    NotMapped = 2,
    Undetermined = 3,
    NeedSync = 4,
    NameConflictResolveNeeded = 5,
    ShouldResolveNameConflict = 6,
    SyncDisabled = 7,
    ResolveVersionConflictNeeded = 8,
    ShouldResolveVersionConflict = 9,
    LocalChangeNeeded = 10,
    ShouldDeleteLocally = 11,
    ShouldCreateFolderLocally = 12,
    ShouldCreateFolderOnServer = 13,
    ShouldDownload = 14,
    ServerChangeNeeded = 15,
    DeletionNeeded = 16,
    DeletionFromServerNeeded = 17,
    CreationOnServerNeeded = 18,
    CreationNeeded = 19,
    CannotMakeServerChange = 20,
    UnselectedFolderShouldBeDeleted = 21,
    UnmapShouldBeForced = 22,
    DoesNotNeedSync = 23,
    ShouldUpload = 24,
    ShouldDeleteFromServer = 25,
    Synced = 26,
    ShouldBeRemoved = 27,
    RemovalNeeded = 28,
    WaitingForUnmap = 29,
    LocalCreationNeeded = 30,
    LocalDeletionNeeded = 31,
    ServerFileDeletionNeeded = 32,
    DownloadNeeded = 33,
    UploadNeeded = 34,
    ShouldMap = 35,
    ShouldUnlink = 36,
    ShouldUnmap = 37,
    AllVersionsAreDifferent = 38,
    ShouldBeMarkedAsSynced = 39,
    DeletionOfUnsyncedFileNeeded = 40,
    CannotBeDeletedForUnsync = 41,
    UnsyncedDoesNotNeedSync = 42,
    CannotBeCreatedOnServer = 43,
    LinkedFolderDoesNotExistLocally = 44,
    Ignored = 45,
    LocalFileDeletionNeeded = 46,
    UnmapNeeded = 47,
    ShouldComputeLocalFileHash = 48,
    ShouldPrepareMappedFolder = 49,
    ShouldRemoveMapping = 50,
    ComputeLocalFileHashNeeded = 51,
    MappingRemovalNeeded = 52,
    MoveNeeded = 53,
    ShouldMoveLocally = 54,
    ShouldMoveOnServer = 55,
    CannotDeleteLocallyAsLocalContentProtected = 56,
    UnicodeEquivalentNameConflictResolveNeeded = 57,
    ShouldResolveServerUnicodeEquivalentNameConflict = 58,
    ShouldResolveLocalUnicodeEquivalentNameConflict = 59,
    CannotResolveUnicodeEquivalentNameConflict = 60,
    AlternateNameConflictResolveNeeded = 61,
    ShouldResolveServerAlternateNameConflict = 62,
    CannotResolveAlternateNameConflict = 63,
    FixLocalPathNeeded = 64,
    ShouldFixLocalPath = 65,
    UnsyncedFolderShouldBeDeleted = 66,
    WaitingForMoveConfirmation = 67,
    PartiallySyncedFolderShouldBeMapped = 68,
    UnsyncedItemNeedToBeUnmappedLocally = 69,
    UnsyncedItemShouldBeUnmappedLocally = 70,
    ShouldEnableFolderSync = 71,
    ShouldDisableFolderOnlySync = 72,
    PartiallySyncedFolderShouldBeCreated = 73,
    UnsyncedFilesWithProtectedLocalVersionNeedToBeMovedOut = 74,
    UnsyncedFilesWithProtectedLocalVersionShouldBeMovedOut = 75,
  }

  /// <summary>
  /// NotMapped is 0, so an unset field of this type reads as NotMapped rather than Exists or
  /// DoesNotExist.
  /// </summary>
  public enum ItemVersionState {
    NotMapped = 0,
    Exists = 1,
    DoesNotExist = 2
  }

  /// <summary>
  /// Numbering starts at 1, so default(LoginError) is 0, which has no name here; Unknown is 1, not
  /// the default.
  /// </summary>
  public enum LoginError {
    Unknown = 1,
    InvalidCredentials = 2,
    ServerUnavailable = 3,
    FileServerSyncDisabled = 4,
    AuthenticationFailed = 5,
    NetworkFailed = 6,
    Other = 7,
    CredentialsRejected = 8,
    ServerUnavailableOrNotFound = 9,
    SslCertificateValidationFailedError = 10,
  }

  /// <summary>
  /// ValidationSucceeded is the only success code at 0; codes 1 through 38 each name a reason for
  /// failing. Because 0 is the default, an unset field of this type reads as success.
  /// </summary>
  public enum MappedFolderLocalValidationResult {
    ValidationSucceeded = 0,
    DriveIsNotFixed = 1,
    FolderIsNotEmpty = 2,
    NotEnoughSpace = 3,
    SourceUnavailable = 4,
    ConflictWithExistingMappings = 5,
    MaximumFilePathReached = 6,
    SubfolderOrAncestorOfProhibitedFolder = 7,
    LocalFolderAlreadyMapped = 8,
    ServerFolderAlreadyMapped = 9,
    LocalPathUnsupported = 10,
    LocalPathIsReparsePoint = 11,
    AccessDenied = 12,
    AlreadyMapped = 13,
    ChangeLocationUnspecificIOError = 14,
    ContainsAnAlreadyMappedFolder = 15,
    DestinationOnNonFixedDrive = 16,
    DestinationPathTooLong = 17,
    HasListPermissionProblem = 18,
    HasReadPermissionProblem = 19,
    InsufficientSpace = 20,
    IsInsideAnAlreadyMappedFolder = 21,
    LocalFolderIsAlreadyBeingSynchronized = 22,
    LocalPathDoesNotExist = 23,
    LocalPathIsAlreadyMapped = 24,
    LocalPathIsNotSupported = 25,
    LocalPathIsSubfolder = 26,
    MappedFolderIsAlreadyBeingSynchronized = 27,
    MappedFolderIsProhibited = 28,
    MaximumFilePathLimitWouldBeExceeded = 29,
    NetworkDriveIsNotSupported = 30,
    NetworkSharesOrSubstDrivesIsNotSupported = 31,
    NotEnoughSpaceOnDestination = 32,
    NotEnoughSpaceOnTargetDrive = 33,
    OtherIssue = 34,
    ReparsePointIsNotSupported = 35,
    ServerPathIsAlreadyMapped = 36,
    TargetDirectoryExists = 37,
    TargetFolderIsNotEmpty = 38,
  }

  /// <summary>
  /// Codes run from 1 to 6 with no zero member, so a default-initialized value matches none of
  /// them.
  /// </summary>
  public enum PolicyType {
    Effective = 1,
    Admin = 2,
    Reviewed = 3,
    Approved = 4,
    RestoreByDate = 5,
    EffectiveSharing = 6,
  }

  /// <summary>
  /// Because these are const fields, C# copies their values into every assembly that uses them, so
  /// changing one takes effect there only after that assembly is rebuilt.
  /// </summary>
  public static class ServiceConstants
  {
    public const string ShellExtensionActiveEventName = "ShellExtensionActiveEvent";
    public const string ShellExtensionsProtocolVersionEventName = "ShellExtensionsProtocolVersionEvent";
    /// <summary>
    /// The version numbers are plain integers, so two sides can compare them directly.
    /// </summary>
    public const int OfficePluginProtocolVersion = 7;
    public const int ShellExtensionsVersion = 5;
    public const int ShellExtensionsProtocolVersion = 5;
  }

  public enum SharingState {
    NotShared = 1,
    SharedToCurrentUser = 2,
    HasAnyPermissions = 3,
    Shared = 4,
    SharedWithMe = 5,
  }

  /// <summary>
  /// The numbers do not rank access from least to most: None is 5, above Owner at 4, so comparing
  /// by value, such as checking level &gt;= Modify, also passes for None.
  /// </summary>
  public enum PermissionLevel {
    View = 1,
    Modify = 2,
    FullControl = 3,
    Owner = 4,
    None = 5,
  }

  /// <summary>
  /// Ignored (4) and Ignore (6) are separate codes, so a check for one does not match the other.
  /// </summary>
  public enum ShellItemSyncIconType {
    None = 1,
    Synced = 2,
    Syncing = 3,
    Ignored = 4,
    Normal = 5,
    Ignore = 6,
  }

  public enum ShellItemShareIconType {
    None = 1,
    InternalShare = 2,
    InternalShareView = 3,
    OwnSharedFolder = 4,
    SharedFolderSharedWithMe = 5,
  }

  /// <summary>
  /// None is 1, not 0, so a default-initialized value matches no category.
  /// </summary>
  public enum SyncIssueCategory {
    None = 1,
    Repeated = 2,
    OneTime = 3
  }
}
