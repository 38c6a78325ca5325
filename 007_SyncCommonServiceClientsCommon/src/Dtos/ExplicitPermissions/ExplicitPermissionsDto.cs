/*
 * Converts a paged list of explicit permissions into an array of entities. Each item goes through
 * ExplicitPermissionDto.ToEntity.
 */
using System.Linq;
using Newtonsoft.Json;
using Sync.Common.Entities.ExplicitPermissions;
using Sync.Common.Entities.Identities;
using Sync.Common.Utils;

namespace Sync.Common.ServiceClients.Common.Dtos.ExplicitPermissions
{
    public class ExplicitPermissionsDto
    {
        [JsonProperty(PropertyName = "items")]
        public ExplicitPermissionDto[] Items { get; set; }

        [JsonProperty(PropertyName = "total_item_count")]
        public int TotalItemCount { get; set; }
    }

    public static class ExplicitPermissionsExtensions
    {
        public static ExplicitPermission[] ToItemsArray(this ExplicitPermissionsDto dto)
        {
            // The branch depends on TotalItemCount, not on Items. A count of 0 returns an empty
            // array even when Items is null. Any other count requires Items to be non-null, and it
            // converts exactly the items present; for example, a count of 5 with 2 items gives 2
            // entities.
            if (dto.TotalItemCount != 0)
            {
                return dto.Items.Select(item => item.ToEntity()).ToArray();
            }

            return new ExplicitPermission[]
                   {
                   };
        }
    }
}
