/*
 * Carries the search inputs that KeywordSearchRequest reads: paging, pattern, option flags and the
 * folder to search. It also holds the identity used to decide whether that folder is the caller's
 * own sync folder.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Search
{
    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Entities.Identities;

    public class SearchRequestQuery
    {
        public int PageNumber { get; set; }

        public int PageSize { get; set; }

        public string SearchPattern { get; set; }

        public GetFolderEntriesOptions Options { get; set; }

        public ServerPath ServerPath { get; set; }

        public GuidIdentity Identity { get; set; }

    }
}
