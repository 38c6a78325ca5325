/*
 * String constants for the path segments used when building service request addresses, so each
 * segment is spelled in one place. The values are lowercase, and several use underscores. Some
 * members are numbered variants of one resource, such as Event2, Permission2 and Permission3.
 * These are distinct strings, not aliases, so choosing one over another changes the segment sent.
 */
namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public static class UriPart
    {
        public const string AvailableName = "available_name";
        public const string Deleted = "deleted";
        /// <summary>
        /// The name and the value differ here: Event holds "get_events", not "events".
        /// </summary>
        public const string Event = "get_events";
        public const string Event2 = "get_events2";
        public const string File = "file";
        public const string Folder = "folder";
        public const string Info = "info";
        public const string Link = "link";
        public const string Permission = "permission";
        public const string Permission2 = "permission2";
        public const string Permission3 = "permission3";
        public const string Restored = "restored";
        public const string Spooled = "spooled";
        public const string Versions = "versions";
        public const string Lock = "lock";
        public const string User = "user";
        public const string UnlockRequests = "unlock_requests";
        public const string Feedback = "feedback";
        /// <summary>
        /// The same pattern as Event: Newsfeed holds "get_newsfeed".
        /// </summary>
        public const string Newsfeed = "get_newsfeed";
        public const string ClientStatus = "client_status";
        public const string Token = "token";
        public const string Code = "code";
        public const string Message = "message";
        public const string Contact = "contact";
        public const string Objects = "objects";
        public const string Key = "key";
        public const string Report = "report";
        public const string Client = "client";
    }
}
