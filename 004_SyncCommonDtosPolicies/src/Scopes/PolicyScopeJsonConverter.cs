/*
 * Creates the empty scope DTO that the shared JSON reader then fills, picked by the "type" value
 * of the incoming object.
 */
using System;

namespace Sync.Common.Dtos.Policies.Scopes
{
    public class PolicyScopeJsonConverter : TypeJsonConverter<PolicyScopeDto, PolicyScopeTypeDto>
    {
        /// <summary>
        /// Each case must return the subclass whose Type getter reports the same value, so the DTO
        /// is written back out with the type it was read with.
        /// </summary>
        protected override PolicyScopeDto CreateDto(PolicyScopeTypeDto type)
        {
            switch (type)
            {
                case PolicyScopeTypeDto.User:
                    return new UserPolicyScopeDto();
                case PolicyScopeTypeDto.UserType:
                    return new UserTypePolicyScopeDto();
                case PolicyScopeTypeDto.Group:
                    return new GroupPolicyScopeDto();
                case PolicyScopeTypeDto.Client:
                    return new ClientPolicyScopeDto();
                case PolicyScopeTypeDto.ClientType:
                    return new ClientTypePolicyScopeDto();
                case PolicyScopeTypeDto.ClientCategory:
                    return new ClientCategoryPolicyScopeDto();
                default:
                    // An unknown scope type stops deserialization with ArgumentOutOfRangeException
                    // rather than yielding a partial scope.
                    throw new ArgumentOutOfRangeException("type");
            }
        }
    }
}
