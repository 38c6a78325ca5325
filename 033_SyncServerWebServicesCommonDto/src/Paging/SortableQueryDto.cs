using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto.Paging
{
    /// <summary>
    /// Request class to encapsulate paging and sort parameters.
    /// </summary>
    /// <typeparam name="TSortType">Type of sort fields enumeration.</typeparam>
    public class SortableQueryDto<TSortType> : BaseQueryDto
    {
        /// <summary>
        /// Gets/sets the sort field.
        /// </summary>
        [JsonProperty(PropertyName = "sort_by", NullValueHandling=NullValueHandling.Ignore)]
        public TSortType SortBy { get; set; }

        /// <summary>
        /// Gets/sets the sort direction.
        /// </summary>
        [JsonProperty(PropertyName = "sort_type")]
        public SortDirectionDto SortDirection { get; set; }
    }
}
