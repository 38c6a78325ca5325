/*
 * Supplies the empty rule DTO that the shared type-driven JSON reader then fills, chosen from the
 * value of the "type" property.
 */
using System;
using Sync.Common.Dtos.Policies.Rules;

namespace Sync.Common.Dtos.Policies.Rules
{
    public class PolicyRuleJsonConverter : TypeJsonConverter<PolicyRuleDto, PolicyRuleTypeDto>
    {
        protected override PolicyRuleDto CreateDto(PolicyRuleTypeDto type)
        {
            switch (type)
            {
                case PolicyRuleTypeDto.Folder:
                    return new FolderPolicyRuleDto();
                case PolicyRuleTypeDto.Schedule:
                    return new SchedulePolicyRuleDto();
                case PolicyRuleTypeDto.Enforce:
                    return new EnforcePolicyRuleDto();
                case PolicyRuleTypeDto.Weblink:
                    return new WeblinkPolicyRuleDto();
                case PolicyRuleTypeDto.RestoreByDate:
                    return new RestoreByDatePolicyRuleDto();
                default:
                    // A type value with no case here, such as an undefined number in the JSON,
                    // aborts deserialization.
                    throw new ArgumentOutOfRangeException("type");
            }
        }
    }
}
