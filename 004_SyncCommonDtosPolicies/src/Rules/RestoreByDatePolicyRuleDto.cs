/*
 * JSON form of a restore-by-date rule, which carries only an enabled flag next to its fixed
 * RestoreByDate type.
 */
using System;
using Newtonsoft.Json;

namespace Sync.Common.Dtos.Policies.Rules
{
    [JsonConverter(typeof(PolicyRuleJsonConverter))]
    public class RestoreByDatePolicyRuleDto : PolicyRuleDto
    {
        [JsonProperty("type")]
        public override PolicyRuleTypeDto Type
        {
            get { return PolicyRuleTypeDto.RestoreByDate; }
        }

        [JsonProperty("is_enabled")]
        public bool IsEnabled { get; set; }

    }
}
