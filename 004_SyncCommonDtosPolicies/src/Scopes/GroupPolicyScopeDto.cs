/*
 * JSON form of a scope that targets one group by numeric id, with a fixed Group type.
 */
using Newtonsoft.Json;

namespace Sync.Common.Dtos.Policies.Scopes
{
    public class GroupPolicyScopeDto : PolicyScopeDto
    {
        public override PolicyScopeTypeDto Type
        {
            get { return PolicyScopeTypeDto.Group; }
        }

        [JsonProperty("group_id")]
        public long GroupID { get; set; }
    }
}
