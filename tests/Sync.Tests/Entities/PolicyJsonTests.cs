/*
 * Round-trips policies through their DTOs and Newtonsoft.Json. One test builds a Policy holding
 * one rule of each kind and checks every rule set after reading it back. Another builds an
 * AdminPolicy for each scope kind and checks its id, scope type and serialized scope. JSON whose
 * rule or scope has an unknown type, or a rule with no type at all, must fail with a
 * JsonException.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Sync.Common.Dtos.Policies;
using Sync.Common.Entities;
using Sync.Common.Entities.Policies;
using Sync.Common.Entities.Policies.Rules;
using Sync.Common.Entities.Policies.Scopes;
using Xunit;

namespace Sync.Tests.Entities
{
    public class PolicyJsonTests
    {
        // The policy repository stores a policy as the JSON of its DTO and reads it back the same way.
        private static Policy RoundTrip(Policy policy)
        {
            // Entity to DTO, DTO to JSON text, then JSON back to DTO and DTO to entity.
            return JsonConvert.DeserializeObject<PolicyDto>(JsonConvert.SerializeObject(policy.ToDto())).ToEntity();
        }

        [Fact]
        public void EachRuleTypeSurvivesTheRoundTrip()
        {
            var policy = new Policy(
                new FolderPolicyRule("Downloads", true),
                new SchedulePolicyRule(new[] { "tmp" }, new[] { "/docs/" }, new[] { "night" }),
                new EnforcePolicyRule(PolicyRuleType.Schedule, true),
                new WeblinkPolicyRule(WeblinkLevel.WriteOnly, true, 7, true, WeblinkUserRestriction.SameOrganization),
                new RestoreByDatePolicyRule(true));

            var result = RoundTrip(policy);

            // The rule types must come back in the same order as they went in.
            Assert.Equal(policy.Rules.Select(r => r.GetType()), result.Rules.Select(r => r.GetType()));
            Assert.True(result.GetFolderRuleSetCopy().IsFolderSynced("Downloads"));
            Assert.Equal(policy.GetScheduleRuleSetCopy(), result.GetScheduleRuleSetCopy());
            Assert.True(result.GetEnforcePolicyRuleSetCopy().IsRuleTypeEnforced(PolicyRuleType.Schedule));
            Assert.Equal(policy.GetWeblinkRuleSetCopy(), result.GetWeblinkRuleSetCopy());
            Assert.Equal(policy.GetRestoreByDatePolicyRuleSetCopy(), result.GetRestoreByDatePolicyRuleSetCopy());
        }

        [Fact]
        public void EachScopeTypeSurvivesTheRoundTrip()
        {
            PolicyScope[] scopes =
            {
                new UserPolicyScope(1), new UserTypePolicyScope("regular"), new GroupPolicyScope(2),
                new ClientPolicyScope(3), new ClientTypePolicyScope("desktop"), new ClientCategoryScope(ClientCategory.Personal)
            };

            foreach (var scope in scopes)
            {
                // Id 5, name "p", the scope under test and no rules.
                var json = JsonConvert.SerializeObject(new AdminPolicy(5, "p", scope, new PolicyRule[0]).ToDto());
                var result = JsonConvert.DeserializeObject<AdminPolicyDto>(json).ToEntity();

                Assert.Equal(5, result.ID);
                Assert.IsType(scope.GetType(), result.Scope);
                // The serialized forms are compared so that the check covers the scope's values
                // and not only its type.
                Assert.Equal(JsonConvert.SerializeObject(scope), JsonConvert.SerializeObject(result.Scope));
            }
        }

        [Theory]
        [InlineData(@"{""rules"":[{""type"":""unknown""}]}")]
        [InlineData(@"{""rules"":[{""relative_path"":""Downloads""}]}")]
        public void RuleOfUnknownTypeIsRejected(string json)
        {
            // The second case has no "type" field at all and must also fail; ThrowsAny accepts any
            // exception derived from JsonException.
            Assert.ThrowsAny<JsonException>(() => JsonConvert.DeserializeObject<PolicyDto>(json));
        }

        [Fact]
        public void ScopeOfUnknownTypeIsRejected()
        {
            // An unknown scope type must fail the whole AdminPolicyDto read.
            Assert.ThrowsAny<JsonException>(() => JsonConvert.DeserializeObject<AdminPolicyDto>(@"{""rules"":[],""scope"":{""type"":""planet""}}"));
        }
    }
}
