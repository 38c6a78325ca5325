/*
 * Carries an administrator policy over JSON: the inherited rules plus an optional numeric id, a
 * display name and one optional scope.
 */
using Newtonsoft.Json;

namespace Sync.Common.Dtos.Policies
{
    public class AdminPolicyDto : PolicyDto
    {
        [JsonProperty("id")]
        public long? ID { get; set; }

        [JsonProperty("display_name")]
        public string DisplayName { get; set; }

        [JsonProperty("scope")]
        public Scopes.PolicyScopeDto Scope { get; set; }
    }
}
