/*
 * Query string parameter names used by service requests, kept as constants so each name is spelled
 * once. The strings go to the server exactly as written, so changing a value changes the request,
 * while renaming the constant does not.
 */
namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    /// <summary>
    /// Query string parameters.
    /// </summary>
    public static class QueryStringParameter
    {
        public const string Grantee = "grantee";
        public const string GranteeIdentity = "grantee_identity";
        public const string GranteeEmail = "grantee_email";
        /// <summary>
        /// The key is the algorithm name itself, sha256, while the constant is called Hash, so code
        /// refers to it by the constant.
        /// </summary>
        public const string Hash = "sha256";
        public const string IncludeDeleted = "include_deleted";
        public const string IncludePermissions = "include_permissions";
        public const string InitialPath = "initial_path";
        public const string Period = "period";
        public const string Recursive = "recursive";
        public const string StartingRevision = "starting_revision";
        public const string Type = "type";
        public const string LockerIdentity = "locker_identity";
        public const string RequesterIdentity = "requester_identity";
        public const string ResponseType = "response_type";
        public const string LocalFolderDeleted = "local_folder_deleted";
        public const string GranteeType = "grantee_type";
        public const string IncludeShares = "include_shares";
        public const string IncludeTags = "include_tags";
        public const string FolderFilter = "folder_filter";
    }
}
