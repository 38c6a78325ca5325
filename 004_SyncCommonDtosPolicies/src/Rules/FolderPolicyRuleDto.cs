/*
 * JSON form of a folder rule: a relative path and whether that folder is synced, tagged with the
 * fixed type Folder.
 */
using Newtonsoft.Json;

namespace Sync.Common.Dtos.Policies.Rules
{
    [JsonConverter(typeof(PolicyRuleJsonConverter))]
    public class FolderPolicyRuleDto : PolicyRuleDto
    {
        [JsonProperty("type")]
        public override PolicyRuleTypeDto Type
        {
            get { return PolicyRuleTypeDto.Folder; }
        }

        [JsonProperty("relative_path")]
        public string RelativePath { get; set; }

        [JsonProperty("is_synced")]
        public bool IsSynced { get; set; }
    }
}
