/*
 * Wraps restore-by-date rules as a value: the constructor copies the given sequence,
 * GetPolicyRules hands out a fresh copy each call, and equality, hashing and the text form all
 * walk the rules in their stored order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sync.Common.Contracts;

namespace Sync.Common.Entities.Policies.Rules
{
    public sealed class RestoreByDatePolicyRuleSet : IRuleSet<RestoreByDatePolicyRule>, IEquatable<RestoreByDatePolicyRuleSet>
    {
        private readonly List<RestoreByDatePolicyRule> rules;

        public RestoreByDatePolicyRuleSet(IEnumerable<RestoreByDatePolicyRule> rules)
        {
            Guard.NotNull(rules, nameof(rules));

            this.rules = rules.ToList();
        }

        public bool IsEmpty => rules.Count == 0;

        public IEnumerable<RestoreByDatePolicyRule> GetPolicyRules()
        {
            return rules.ToList();
        }

        public bool Equals(RestoreByDatePolicyRuleSet other)
        {
            // Order counts: rule lists [a, b] and [b, a] are unequal, while two empty sets are
            // equal.
            return other != null && rules.SequenceEqual(other.rules);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RestoreByDatePolicyRuleSet);
        }

        public override int GetHashCode()
        {
            // Starts at 0 and for each rule multiplies by 397 and XORs its hash, so order changes
            // the result; an empty set hashes to 0.
            return rules.Aggregate(0, (hash, rule) => unchecked(hash * 397 ^ rule.GetHashCode()));
        }

        public override string ToString()
        {
            return string.Join(", ", rules);
        }
    }
}
