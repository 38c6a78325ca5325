/*
 * Error codes the storage service can report. StorageServiceException matches error strings
 * against these names ignoring case, and uses each member's position as its int code. Inserting or
 * reordering members therefore changes the numbers reported for known errors.
 */
namespace Sync.Server.WebServices.StorageService.Client.Common.Exceptions
{
    /// <summary>
    /// The storage service error code.
    /// </summary>
    public enum StorageServiceErrorCode
    {
        /// <summary>
        /// Position 0; StorageServiceException also gives 0 to a null or empty error string.
        /// </summary>
        UnrecognizedError,

        // General client-side errors.
        BadRequest,
        MissingHeader,
        InvalidHeader,
        ExcessHeader,
        WrongDigest,
        InvalidDataFormat,

        // Authentication/authorization errors.
        InheritedPermission,
        AccountDisabled,
        InvalidCredentials,
        UserDisabled,
        Forbidden,

        // Specific resource errors.
        InvalidName,
        NotFound,
        MethodNotAllowed,
        AlreadyExists,
        FolderNotEmpty,
        MissingParentFolder,
        UploadInProgress,
        Locked,
        LengthRequired,
        PreconditionFailed,
        InvalidRange,
        /// <summary>
        /// On a 403 reply, GetClientStatusRequest turns this code into ClientStatus.WipeRequested
        /// instead of an error.
        /// </summary>
        WipeRequested,

        // General server-side errors.
        Internal,
        PathTooLong,
        ObsoleteKey,

        InvalidPassword,
        PasswordChanged,

        ExternalUserCreationForbidden,

        UserAlreadyExists,

        FileServerSyncDisabled,

        NameIsNotAvailable,
        LockingError,
        ItemAlreadyExists,
        PathAlreadyExists
    }
}
