/*
 * JSON shape of a policy: just its array of rules under "rules".
 */
using Newtonsoft.Json;
using Sync.Common.Dtos.Policies.Rules;

namespace Sync.Common.Dtos.Policies
{
    public class PolicyDto
    {
        [JsonProperty("rules")]
        public PolicyRuleDto[] Rules { get; set; }
    }
}
