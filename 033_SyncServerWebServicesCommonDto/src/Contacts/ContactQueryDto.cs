/*
 * Query for contacts, sorted by ContactSortByDto. Each filter is optional and is omitted from the
 * JSON while it is null.
 */
using System;
using Newtonsoft.Json;
using Sync.Common.Entities.FileSystem;
using Sync.Server.WebServices.Common.Dto.Paging;

namespace Sync.Server.WebServices.Common.Dto.Contacts
{
    public class ContactQueryDto : SortableQueryDto<ContactSortByDto>
    {
        [JsonProperty(PropertyName = "types", NullValueHandling = NullValueHandling.Ignore)]
        public ContactTypeDto[] Types { get; set; }

        [JsonProperty(PropertyName = "start_with", NullValueHandling = NullValueHandling.Ignore)]
        public string StartWith { get; set; }

        /// <summary>
        /// The two ServerPath members are independent: either, both or neither may be set, and each
        /// travels under its own JSON name.
        /// </summary>
        [JsonProperty(PropertyName = "include_effective_permissions_for", NullValueHandling = NullValueHandling.Ignore)]
        public ServerPath IncludeEffectivePermissionsFor { get; set; }

        [JsonProperty(PropertyName = "include_explicit_permissions_for", NullValueHandling = NullValueHandling.Ignore)]
        public ServerPath IncludeExplicitPermissionsFor { get; set; }

        /// <summary>
        /// This is nullable, so no group filter is sent until a Guid is set.
        /// </summary>
        [JsonProperty(PropertyName = "member_of_group", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? MemberOfGroup { get; set; }
    }
}
