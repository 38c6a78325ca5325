using System.Collections.Generic;
using System.Linq;

using Sync.Common.Contracts;
using Sync.Common.Entities.Policies.Rules;

namespace Sync.Common.Entities.Policies
{
    /// <summary>
    /// A set of policy rules of any kind; the rule sets of one kind are read from it as copies.
    /// </summary>
    public class Policy
    {
        public static readonly Policy Empty = new Policy();

        public Policy(params PolicyRule[] rules)
            : this((IEnumerable<PolicyRule>)rules)
        {
        }

        public Policy(IEnumerable<PolicyRule> rules)
        {
            Guard.NotNull(rules, "rules");

            Rules = rules.ToArray();
        }

        public IEnumerable<PolicyRule> Rules { get; private set; }

        public IEnumerable<T> GetRules<T>() where T : PolicyRule
        {
            return Rules.OfType<T>();
        }

        public FolderPolicyRuleSet GetFolderRuleSetCopy()
        {
            return new FolderPolicyRuleSet(GetRules<FolderPolicyRule>());
        }

        public EnforcePolicyRuleSet GetEnforcePolicyRuleSetCopy()
        {
            return new EnforcePolicyRuleSet(GetRules<EnforcePolicyRule>());
        }

        public SchedulePolicyRuleSet GetScheduleRuleSetCopy()
        {
            return new SchedulePolicyRuleSet(this);
        }

        public WeblinkPolicyRuleSet GetWeblinkRuleSetCopy()
        {
            return new WeblinkPolicyRuleSet(this);
        }

        public RestoreByDatePolicyRuleSet GetRestoreByDatePolicyRuleSetCopy()
        {
            return new RestoreByDatePolicyRuleSet(GetRules<RestoreByDatePolicyRule>());
        }

        /// <summary>
        /// Returns a new policy in which the rules of type <typeparamref name="T"/> are those of the specified rule set.
        /// </summary>
        public Policy GetPolicyWithReplacedRuleSet<T>(IRuleSet<T> ruleSet) where T : PolicyRule
        {
            Guard.NotNull(ruleSet, "ruleSet");

            return new Policy(Rules.Where(rule => !(rule is T)).Concat(ruleSet.GetPolicyRules()));
        }

        public override string ToString()
        {
            return string.Join(", ", Rules);
        }
    }
}
