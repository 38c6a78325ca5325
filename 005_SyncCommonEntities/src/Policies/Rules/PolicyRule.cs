/*
 * Common base type for policy rules; it holds no state.
 */
namespace Sync.Common.Entities.Policies.Rules
{
    public abstract class PolicyRule
    {
        protected PolicyRule()
        {
            
        }
    }
}
