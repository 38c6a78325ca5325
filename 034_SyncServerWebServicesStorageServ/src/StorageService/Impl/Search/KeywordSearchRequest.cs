namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Search
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Utils;
    using Sync.Common.Utils.Extensions;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;
    using Sync.Server.WebServices.StorageService.Client.StorageService.Impl;
    using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto;

    using ServerFileSystemEntryExtensions = Sync.Server.WebServices.Common.Dto.Converters.ServerFileSystemEntryExtensions;

    public class KeywordSearchRequest : ItemRequest<SearchResultInfo>
    {
        private readonly SearchRequestQuery query;


        public KeywordSearchRequest(Uri baseUri, SearchRequestQuery query)
            : base(baseUri, query.ServerPath)
        {
            Guard.NotNull(query, "query");
            this.query = query;
        }

        protected override RequestMethod Method => RequestMethod.Get;

        protected override string ItemTypeUriPart => "objects";

        protected override List<NameValue> GetQueryStringParameters()
        {
            // The base parameters are not included, because this list is built from scratch.
            // include_trashed is 1 or 0 depending on the IncludeDeleted flag, and exclude_obsolete
            // is always 1. page_size is an empty string when PageSize is zero or negative.
            return new List<NameValue>()
                       {
                           new NameValue("search_string", query.SearchPattern),
                           new NameValue("include_trashed", IsEnumValueSet(query.Options, GetFolderEntriesOptions.IncludeDeleted) ? "1" : "0"),
                           new NameValue("exclude_obsolete", "1"),
                           new NameValue("page_size", query.PageSize > 0 ? query.PageSize.ToString() : string.Empty),
                           new NameValue("page_number", query.PageNumber)
                       };
        }

        protected override Uri GetUri()
        {
            string recursive = IsEnumValueSet(query.Options, GetFolderEntriesOptions.Recursive) ? "/**" : string.Empty;

            if (query.Identity == query.ServerPath.Identity && query.ServerPath.IsSyncFolder)
            {
                string userMasterFolderUriPart = string.Format("/*/{0}{1}", TopLevelFoldersName.MyFiles.GetStringValue(), recursive);
                return GetUriFromRelative(this.ItemTypeUriPart + userMasterFolderUriPart);
            }

            return GetUriFromRelative(this.ItemTypeUriPart + query.ServerPath + recursive);
        }

        protected override SearchResultInfo ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            SearchResultDto searchResponse = JsonSerializationHelper.DeserializeFromStream<SearchResultDto>(responseStream);

            // Items is a lazy Select over the DTO entries, so each entry is converted only when
            // the result is enumerated.
            return new SearchResultInfo()
                       {
                           TotalEntries = searchResponse.TotalCount,
                           Items = searchResponse.FileSystemEntries.Select(ServerFileSystemEntryExtensions.ToServerFileSystemEntryInfo)
                       };
        }

        /// <summary>
        /// Returns true only if every bit of search is also set in expression; a search value of
        /// zero always returns true.
        /// </summary>
        private bool IsEnumValueSet(GetFolderEntriesOptions expression, GetFolderEntriesOptions search)
        {
            return (expression & search) == search;
        }
    }
}
