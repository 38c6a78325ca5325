/*
 * Maps between rule entities and rule DTOs by the runtime type of the rule, with one arm per rule
 * kind: folder, schedule, enforce, weblink and restore-by-date. Each arm copies fields one to one
 * and hands nested enums to their own converters, and an exception from any of those stops the
 * whole mapping. A rule whose type has no arm ends in an exception with the message "Invalid
 * policy rule."
 */
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.Policies.Rules;
using Sync.Common.Entities.Policies;
using Sync.Common.Utils;

namespace Sync.Common.Dtos.Policies.Rules
{
    public static class PolicyRuleExtensions
    {
        public static PolicyRuleDto ToDto(this PolicyRule rule)
        {
            Guard.NotNull(rule, "rule");

            return Switch<PolicyRuleDto>.OnType(rule)
                                .Case((FolderPolicyRule folderRule) => new FolderPolicyRuleDto { RelativePath = folderRule.RelativePath, IsSynced = folderRule.IsSynced })
                                .Case((SchedulePolicyRule scheduleRule) => new SchedulePolicyRuleDto { Extensions = scheduleRule.Extensions.ToArray(), Filters = scheduleRule.Filters.ToArray(), Schedule = scheduleRule.Schedule.ToArray() })
                                .Case((EnforcePolicyRule enforcedRule) => new EnforcePolicyRuleDto { IsEnforced = enforcedRule.IsEnforced, TargetRuleType = enforcedRule.Type.ToDto() })
                                .Case((WeblinkPolicyRule weblinkPolicyRule) => new WeblinkPolicyRuleDto
                                                                                   {
                                                                                       IsEnabled = weblinkPolicyRule.IsEnabled, 
                                                                                       Level = weblinkPolicyRule.Level.ToDto(), 
                                                                                       MaxExpirationPeriod = weblinkPolicyRule.MaxExpirationPeriod, 
                                                                                       PasswordRequired = weblinkPolicyRule.PasswordRequired, 
                                                                                       UserRestriction = weblinkPolicyRule.UserRestriction.ToDto()
                                                                                   })
                                .Case((RestoreByDatePolicyRule restoreByDatePolicyRule) => new RestoreByDatePolicyRuleDto { IsEnabled = restoreByDatePolicyRule.IsEnabled })
                                .OtherwiseThrow("Invalid policy rule.")
                                .Result;
        }

        public static PolicyRule ToEntity(this PolicyRuleDto ruleDto)
        {
            Guard.NotNull(ruleDto, "ruleDto");

            return Switch<PolicyRule>.OnType(ruleDto)
                          .Case((FolderPolicyRuleDto folderRuleDto) => new FolderPolicyRule(folderRuleDto.RelativePath, folderRuleDto.IsSynced))
                          .Case((SchedulePolicyRuleDto scheduleRuleDto) => new SchedulePolicyRule(scheduleRuleDto.Extensions ?? new string[0], scheduleRuleDto.Filters ?? new string[0], scheduleRuleDto.Schedule))
                          .Case((EnforcePolicyRuleDto enforceRuleDto) => new EnforcePolicyRule(enforceRuleDto.TargetRuleType.ToEntity(), enforceRuleDto.IsEnforced))
                          .Case((WeblinkPolicyRuleDto weblinkPolicyRuleDto) => new WeblinkPolicyRule(
                              weblinkPolicyRuleDto.Level.ToEntity(),
                              weblinkPolicyRuleDto.IsEnabled,
                              weblinkPolicyRuleDto.MaxExpirationPeriod,
                              weblinkPolicyRuleDto.PasswordRequired,
                              weblinkPolicyRuleDto.UserRestriction.ToEntity()))
                          .Case((RestoreByDatePolicyRuleDto restoreByDatePolicyRuleDto) => new RestoreByDatePolicyRule(restoreByDatePolicyRuleDto.IsEnabled))
                          .OtherwiseThrow("Invalid policy rule.")
                          .Result;
        }
    }
}
