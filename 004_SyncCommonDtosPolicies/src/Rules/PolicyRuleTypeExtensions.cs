/*
 * Translates rule type values one to one between the DTO enum and the entity enum, matching
 * members by name.
 */
using System;
using Sync.Common.Entities.Policies;

namespace Sync.Common.Dtos.Policies.Rules
{
    public static class PolicyRuleTypeExtensions
    {
        public static PolicyRuleType ToEntity(this PolicyRuleTypeDto policyRuleTypeDto)
        {
            switch (policyRuleTypeDto)
            {
                case PolicyRuleTypeDto.Enforce:
                    return PolicyRuleType.Enforce;
                case PolicyRuleTypeDto.Folder:
                    return PolicyRuleType.Folder;
                case PolicyRuleTypeDto.Schedule:
                    return PolicyRuleType.Schedule;
                case PolicyRuleTypeDto.Weblink:
                    return PolicyRuleType.Weblink;
                default:
                    // Only Enforce, Folder, Schedule and Weblink map here; any other value throws
                    // ArgumentException, which also ends the conversion of an enforce rule that
                    // targets it.
                    throw new ArgumentException("Invalid policy rule type");
            }
        }

        public static PolicyRuleTypeDto ToDto(this PolicyRuleType policyRuleType)
        {
            switch (policyRuleType)
            {
                case PolicyRuleType.Folder:
                    return PolicyRuleTypeDto.Folder;
                case PolicyRuleType.Schedule:
                    return PolicyRuleTypeDto.Schedule;
                case PolicyRuleType.Enforce:
                    return PolicyRuleTypeDto.Enforce;
                case PolicyRuleType.Weblink:
                    return PolicyRuleTypeDto.Weblink;
                default:
                    // Handles the same four members as the reverse direction, so each value
                    // converts back to what it came from.
                    throw new ArgumentException("Invalid policyRuleType");
            }
        }
    }
}
