using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto.Paging
{
    /// <summary>
    /// Encapsulates paging parameters.
    /// </summary>
    public class BaseQueryDto
    {
        /// <summary>
        /// Gets/sets the number of the requested page.
        /// </summary>
        [JsonProperty(PropertyName = "page_number")]
        public int PageNumber { get; set; }

        /// <summary>
        /// Gets/sets the size of the requested page.
        /// </summary>
        [JsonProperty(PropertyName = "page_size")]
        public int PageSize { get; set; }

        /// <summary>
        /// Gets/sets the search term.
        /// </summary>
        [JsonProperty(PropertyName = "search_string", NullValueHandling = NullValueHandling.Ignore)]
        public string SearchString { get; set; }
    }
}
