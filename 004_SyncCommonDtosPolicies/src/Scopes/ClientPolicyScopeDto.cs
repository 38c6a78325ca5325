/*
 * JSON form of a scope that targets one client by its numeric id, with a fixed Client type.
 */
using Newtonsoft.Json;

namespace Sync.Common.Dtos.Policies.Scopes
{
    public class ClientPolicyScopeDto : PolicyScopeDto
    {
        public override PolicyScopeTypeDto Type
        {
            get { return PolicyScopeTypeDto.Client; }
        }

        [JsonProperty("client_id")]
        public long ClientID { get; set; }
    }
}
