/*
 * Immutable rule pairing a policy rule type with whether that rule is enforced; both values are
 * fixed at construction.
 */
namespace Sync.Common.Entities.Policies.Rules
{
    public class EnforcePolicyRule : PolicyRule
    {
        public EnforcePolicyRule(PolicyRuleType type, bool isEnforced)
        {
            this.Type = type;
            this.IsEnforced = isEnforced;
        }

        public PolicyRuleType Type { get; private set; }

        public bool IsEnforced { get; private set; }
    }
}
