/*
 * Base of scope DTOs; the converter reads "type" to choose which subclass to build.
 */
using Newtonsoft.Json;

namespace Sync.Common.Dtos.Policies.Scopes
{
    [JsonConverter(typeof(PolicyScopeJsonConverter))]
    public abstract class PolicyScopeDto
    {
        [JsonProperty("type")]
        public abstract PolicyScopeTypeDto Type { get; }
    }
}
