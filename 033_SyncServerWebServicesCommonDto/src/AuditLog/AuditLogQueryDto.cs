/*
 * Query for audit log entries, sorted by AuditLogSortablePropertiesDto. The organization is always
 * sent; every other filter is optional and left out of the JSON while it is null.
 */
using System;
using Newtonsoft.Json;
using Sync.Server.WebServices.Common.Dto.Paging;

namespace Sync.Server.WebServices.Common.Dto.AuditLog
{
    public class AuditLogQueryDto : SortableQueryDto<AuditLogSortablePropertiesDto>
    {
        /// <summary>
        /// This member is not nullable and has no NullValueHandling, so it is written even when
        /// unset, as 0.
        /// </summary>
        [JsonProperty(PropertyName = "organization_id")]
        public int OrganizationID { get; set; }

        /// <summary>
        /// A null leaves the unit filter out of the JSON entirely, while an empty array is still
        /// written as [].
        /// </summary>
        [JsonProperty(PropertyName = "organizational_unit_ids", NullValueHandling = NullValueHandling.Ignore)]
        public int[] OrganizationalUnitIDs { get; set; }

        [JsonProperty(PropertyName = "user_id", NullValueHandling = NullValueHandling.Ignore)]
        public string UserID { get; set; }

        [JsonProperty(PropertyName = "client_id", NullValueHandling = NullValueHandling.Ignore)]
        public string ClientID { get; set; }

        [JsonProperty(PropertyName = "filter_by_category", NullValueHandling = NullValueHandling.Ignore)]
        public AuditLogCategoryPropertiesDto? FilterByCategory { get; set; }

        /// <summary>
        /// FilterDateFrom and FilterDateTo are independent, so either end of the range can be sent
        /// without the other.
        /// </summary>
        [JsonProperty(PropertyName = "filter_date_from", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? FilterDateFrom { get; set; }

        [JsonProperty(PropertyName = "filter_date_to", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? FilterDateTo { get; set; }
    }
}
