/*
 * Holds one page of search output: the server's total match count and the converted entries from
 * this response.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Search
{
    using System.Collections.Generic;

    using Sync.Common.Entities.FileSystem;

    public class SearchResultInfo
    {
        public int TotalEntries { get; set; }

        public IEnumerable<ServerFileSystemEntryInfo> Items { get; set; }
    }
}
