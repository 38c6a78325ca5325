/*
 * Query shape for a paged, sorted permission listing: item path, page number and size, sort field
 * and sort direction.
 */
using Newtonsoft.Json;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Permissions;
using Sync.Server.WebServices.Common.Dto;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto {
    public class Permissions3QueryDto {
        [JsonProperty("path")]
        public ServerPath Path { get; set; }

        /// <summary>
        /// Its page and sort keys match the query parameter names that GetPermissions3Request
        /// sends.
        /// </summary>
        [JsonProperty("page_number")]
        public int PageNumber { get; set; }

        [JsonProperty("page_size")]
        public int PageSize { get; set; }

        [JsonProperty("sort_by", NullValueHandling = NullValueHandling.Ignore)]
        public ShareDialogPermissionSortType SortBy { get; set; }

        [JsonProperty("sort_type")]
        public SortDirectionDto SortDirection { get; set; }
    }
}
