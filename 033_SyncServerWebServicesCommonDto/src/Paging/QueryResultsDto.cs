using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto.Paging
{
    /// <summary>
    /// A container class that holds the results of a paged query along with the
    /// total result count.
    /// </summary>
    public class QueryResultsDto<T> where T: class
    {

        /// <summary>
        /// Gets/sets the total item count of the query.
        /// </summary>
        [JsonProperty(PropertyName = "total_item_count", Required = Required.Always)]
        public int TotalCount { get; set; }

        /// <summary>
        /// Gets/sets the list of items in this page.
        /// </summary>
        [JsonProperty(PropertyName = "items")]
        public T[] Items { get; set; }
    }
}
