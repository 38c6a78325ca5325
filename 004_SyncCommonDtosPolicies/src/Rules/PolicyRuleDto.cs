/*
 * Base of every rule DTO; each subclass returns a fixed "type" value, which the converter reads to
 * pick the subclass.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sync.Common.Dtos.Policies.Rules;

namespace Sync.Common.Dtos.Policies.Rules
{
    [JsonConverter(typeof(PolicyRuleJsonConverter))]
    public abstract class PolicyRuleDto
    {
        [JsonProperty("type")]
        public abstract PolicyRuleTypeDto Type { get; }
    }
}
