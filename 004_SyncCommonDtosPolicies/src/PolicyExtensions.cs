/*
 * Converts policies and admin policies between entity and DTO form in both directions, handing
 * each rule to the rule converters and the scope to the scope converters. The admin overloads copy
 * id and display name unchanged and map a null scope to a null scope either way, so a policy with
 * no scope survives a round trip.
 */
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Dtos.Policies.Rules;
using Sync.Common.Dtos.Policies.Scopes;
using Sync.Common.Entities.Policies;
using Sync.Common.Entities.Policies.Rules;

namespace Sync.Common.Dtos.Policies
{
    public static class PolicyExtensions
    {
        public static PolicyDto ToDto(this Policy policy)
        {
            Guard.NotNull(policy, "policy");

            return new PolicyDto
                   {
                       Rules = policy.Rules.Select(rule => rule.ToDto()).ToArray(), 
                   };
        }

        public static Policy ToEntity(this PolicyDto policyDto)
        {
            Guard.NotNull(policyDto, "policyDto");

            // Rules must not be null, because Select on a null array throws ArgumentNullException;
            // a DTO read from JSON without "rules" fails here.
            return new Policy(policyDto.Rules.Select(ruleDto => ruleDto.ToEntity()).ToArray());
        }

        public static AdminPolicyDto ToDto(this AdminPolicy adminPolicy)
        {
            Guard.NotNull(adminPolicy, "adminPolicy");

            var policyDto = new AdminPolicyDto
                            {
                                ID = adminPolicy.ID,
                                DisplayName = adminPolicy.DisplayName,
                                Scope = adminPolicy.Scope != null ? adminPolicy.Scope.ToDto() : null,
                                Rules = adminPolicy.Rules.Select(rule => rule.ToDto()).ToArray(),
                            };

            return policyDto;
        }

        public static AdminPolicy ToEntity(this AdminPolicyDto adminPolicyDto)
        {
            Guard.NotNull(adminPolicyDto, "adminPolicyDto");

            return new AdminPolicy(
                adminPolicyDto.ID, 
                adminPolicyDto.DisplayName, 
                adminPolicyDto.Scope != null ? adminPolicyDto.Scope.ToEntity() : null,
                adminPolicyDto.Rules.Select(ruleDto => ruleDto.ToEntity()).ToArray());
        }
    }
}
