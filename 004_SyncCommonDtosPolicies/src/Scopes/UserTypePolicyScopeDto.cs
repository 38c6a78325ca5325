/*
 * JSON form of a scope that targets users by a user type string, with a fixed UserType type.
 */
using Newtonsoft.Json;

namespace Sync.Common.Dtos.Policies.Scopes
{
    public class UserTypePolicyScopeDto : PolicyScopeDto
    {
        public override PolicyScopeTypeDto Type
        {
            get { return PolicyScopeTypeDto.UserType; }
        }

       [JsonProperty("user_type")]
        public string UserType { get; set; }
    }
}
