/*
 * JSON form of a rule that names another rule type and whether it is enforced; its own "type" is
 * always Enforce.
 */
using Newtonsoft.Json;

namespace Sync.Common.Dtos.Policies.Rules
{
    [JsonConverter(typeof(PolicyRuleJsonConverter))]
    public class EnforcePolicyRuleDto : PolicyRuleDto
    {
        [JsonProperty("type")]
        public override PolicyRuleTypeDto Type
        {
            get { return PolicyRuleTypeDto.Enforce; }
        }

        [JsonProperty("target_rule_type")]
        public PolicyRuleTypeDto TargetRuleType { get; set; }

        [JsonProperty("is_enforced")]
        public bool IsEnforced { get; set; }
    }
}
