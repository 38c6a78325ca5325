/*
 * Holds link-sharing policy rules indexed by link level, so a caller can fetch the rule for one
 * level in a single lookup. When the policy has no rule for a level, a freshly built default rule
 * is returned instead. The rules come either from a policy's rule list or straight from the
 * caller, and they are fixed after construction. Equality and hashing compare the level-to-rule
 * maps, not the order the rules were given in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sync.Common.Contracts;
using Sync.Common.Utils.Collections;

namespace Sync.Common.Entities.Policies.Rules
{
    public sealed class WeblinkPolicyRuleSet : IRuleSet<WeblinkPolicyRule>, IEquatable<WeblinkPolicyRuleSet>
    {
        /// <summary>
        /// Keyed by each rule's Level, so the set holds at most one rule per level.
        /// </summary>
        private readonly Dictionary<WeblinkLevel, WeblinkPolicyRule> weblinkPolicyRules;

        public WeblinkPolicyRuleSet(Policy policy)
            : this(policy.GetRules<WeblinkPolicyRule>())
        {
        }

        public WeblinkPolicyRuleSet(params WeblinkPolicyRule[] rules)
            : this((IEnumerable<WeblinkPolicyRule>)rules)
        {
        }

        public WeblinkPolicyRuleSet(IEnumerable<WeblinkPolicyRule> rules)
        {
            Guard.NotNull(rules, nameof(rules));

            // ToDictionary throws ArgumentException when two rules share a Level, so a rule list
            // must not repeat a level.
            weblinkPolicyRules = rules.ToDictionary(x => x.Level, x => x);
        }

        public bool IsEmpty => weblinkPolicyRules.Count == 0;

        public static bool operator ==(WeblinkPolicyRuleSet left, WeblinkPolicyRuleSet right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(WeblinkPolicyRuleSet left, WeblinkPolicyRuleSet right)
        {
            return !Equals(left, right);
        }

        public WeblinkPolicyRule GetWeblinkPolicyRule(WeblinkLevel level)
        {
            // A missing level yields a new default instance on each call, built for the requested
            // level; the map itself is never filled in.
            return weblinkPolicyRules.ContainsKey(level) ? weblinkPolicyRules[level] : new WeblinkPolicyRule(level, true, 0, false, WeblinkUserRestriction.None);
        }

        public IEnumerable<WeblinkPolicyRule> GetPolicyRules()
        {
            // Returns a new list, so callers who add or remove items leave this set's map
            // unchanged.
            return new List<WeblinkPolicyRule>(weblinkPolicyRules.Values);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((WeblinkPolicyRuleSet)obj);
        }

        public override int GetHashCode()
        {
            return DictionaryEqualityComparer.GetHashCode(weblinkPolicyRules);
        }

        public override string ToString()
        {
            // Each entry prints in KeyValuePair's "[level, rule]" form.
            return string.Join(",", weblinkPolicyRules.Select(x => x.ToString()));
        }

        public bool Equals(WeblinkPolicyRuleSet other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return DictionaryEqualityComparer.Equals(weblinkPolicyRules, other.weblinkPolicyRules);
        }
    }
}
