/*
 * JSON form of a scope that targets clients by a client type string, with a fixed ClientType type.
 */
using Newtonsoft.Json;

namespace Sync.Common.Dtos.Policies.Scopes
{
    public class ClientTypePolicyScopeDto : PolicyScopeDto
    {
        public override PolicyScopeTypeDto Type
        {
            get { return PolicyScopeTypeDto.ClientType; }
        }

        [JsonProperty("client_type")]
        public string ClientType { get; set; }
    }
}
