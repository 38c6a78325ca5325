/*
 * JSON form of a scope that targets one user by numeric id, with a fixed User type.
 */
using Newtonsoft.Json;

namespace Sync.Common.Dtos.Policies.Scopes
{
    public class UserPolicyScopeDto : PolicyScopeDto
    {
        public override PolicyScopeTypeDto Type
        {
            get { return PolicyScopeTypeDto.User; }
        }

        [JsonProperty("user_id")]
        public long UserID { get; set; }
    }
}
