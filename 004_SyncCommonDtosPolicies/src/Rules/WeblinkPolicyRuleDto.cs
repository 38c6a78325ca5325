/*
 * JSON form of a weblink rule: whether links are allowed, the highest access level, whether a
 * password is needed, a user restriction and a maximum expiration period.
 */
using Newtonsoft.Json;

namespace Sync.Common.Dtos.Policies.Rules
{
    [JsonConverter(typeof(PolicyRuleJsonConverter))]
    public class WeblinkPolicyRuleDto : PolicyRuleDto
    {
        [JsonProperty("type")]
        public override PolicyRuleTypeDto Type
        {
            get { return PolicyRuleTypeDto.Weblink; }
        }

        [JsonProperty("is_enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Plain integer with no unit stated in this code; it is copied unchanged in both
        /// directions.
        /// </summary>
        [JsonProperty("max_expiration_period")]
        public int MaxExpirationPeriod { get; set; }

        [JsonProperty("level")]
        public WeblinkLevelDto Level { get; set; }

        [JsonProperty("password_required")]
        public bool PasswordRequired { get; set; }

        [JsonProperty("user_restriction")]
        public WeblinkUserRestrictionDto UserRestriction { get; set; }
    }
}
