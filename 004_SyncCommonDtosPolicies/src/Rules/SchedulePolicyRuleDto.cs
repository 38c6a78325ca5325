/*
 * Holds a schedule rule's extensions, filters and schedule entries as string arrays under the
 * given JSON names, and reads and writes through the custom policy rule converter.
 */
using Newtonsoft.Json;

namespace Sync.Common.Dtos.Policies.Rules {
    [JsonConverter(typeof(PolicyRuleJsonConverter))]
    public class SchedulePolicyRuleDto : PolicyRuleDto {
        public SchedulePolicyRuleDto() { }

        [JsonProperty("type")]
        public override PolicyRuleTypeDto Type
        {
            // Getter-only and fixed, so every instance reports Schedule whatever input built it.
            get { return PolicyRuleTypeDto.Schedule; }
        }

        [JsonProperty("extensions")]
        public string[] Extensions { get; set; }

        [JsonProperty("filters")]
        public string[] Filters { get; set; }

        [JsonProperty("schedule")]
        public string[] Schedule { get; set; }
    }
}
