/*
 * Keeps, for each policy rule type, whether an enforce rule enforces it. The set is built from a
 * list of enforce rules in which a later rule for the same type overwrites an earlier one. Rules
 * go back out as new EnforcePolicyRule objects made from the stored pairs. Equality and hash code
 * both work on the stored type-to-flag pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sync.Common.Contracts;
using Sync.Common.Utils.Collections;

namespace Sync.Common.Entities.Policies.Rules
{
    /// <summary>
    /// Enforce policy rules keyed by the rule type they enforce (a later rule for a type replaces an earlier one).
    /// </summary>
    public sealed class EnforcePolicyRuleSet : IRuleSet<EnforcePolicyRule>, IEquatable<EnforcePolicyRuleSet>
    {
        private readonly Dictionary<PolicyRuleType, bool> isEnforcedByType = new Dictionary<PolicyRuleType, bool>();

        public EnforcePolicyRuleSet(IEnumerable<EnforcePolicyRule> rules)
        {
            Guard.NotNull(rules, nameof(rules));

            foreach (var rule in rules)
            {
                // Indexer assignment, not Add, so a duplicate type replaces the earlier entry
                // instead of throwing. For example, rules (T, true) then (T, false) leave T not
                // enforced.
                isEnforcedByType[rule.Type] = rule.IsEnforced;
            }
        }

        public bool IsEmpty => isEnforcedByType.Count == 0;

        public static bool operator ==(EnforcePolicyRuleSet left, EnforcePolicyRuleSet right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(EnforcePolicyRuleSet left, EnforcePolicyRuleSet right)
        {
            return !Equals(left, right);
        }

        public IEnumerable<EnforcePolicyRule> GetPolicyRules()
        {
            // ToList builds the list at call time, with one rule per stored type.
            return isEnforcedByType.Select(x => new EnforcePolicyRule(x.Key, x.Value)).ToList();
        }

        public bool IsRuleTypeEnforced(PolicyRuleType ruleType)
        {
            bool isEnforced;
            // A type with no rule counts as not enforced, the same as a rule whose IsEnforced is
            // false.
            return isEnforcedByType.TryGetValue(ruleType, out isEnforced) && isEnforced;
        }

        public bool Equals(EnforcePolicyRuleSet other)
        {
            return !ReferenceEquals(other, null) && DictionaryEqualityComparer.Equals(isEnforcedByType, other.isEnforcedByType);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EnforcePolicyRuleSet);
        }

        public override int GetHashCode()
        {
            return DictionaryEqualityComparer.GetHashCode(isEnforcedByType);
        }

        public override string ToString()
        {
            return string.Join(", ", isEnforcedByType.Select(x => string.Format("{0}: {1}", x.Key, x.Value)));
        }
    }
}
