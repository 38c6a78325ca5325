/*
 * JSON form of a scope that selects clients by category; its type is fixed to ClientCategory.
 */
using Newtonsoft.Json;

namespace Sync.Common.Dtos.Policies.Scopes
{
    public class ClientCategoryPolicyScopeDto : PolicyScopeDto
    {
        public override PolicyScopeTypeDto Type
        {
            get { return PolicyScopeTypeDto.ClientCategory; }
        }

        [JsonProperty("client_category")]
        public ClientCategoryDto ClientCategory { get; set; }
    }
}
