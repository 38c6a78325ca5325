/*
 * Creates an applier for one policy rule type; PolicyManager creates a new one for each rule set
 * change.
 */
using Sync.Common.Entities.Policies.Rules;

namespace Sync.Desktop.Core.Policies.Impl
{
    public interface IPolicyRuleSetApplierFactory
    {
        IPolicyRuleSetApplier<T> CreatePolicyRuleSetApplier<T>() where T : PolicyRule;
    }
}
