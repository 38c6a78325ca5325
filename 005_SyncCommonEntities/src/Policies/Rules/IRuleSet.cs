/*
 * A set of policy rules, covariant in the rule type it yields.
 */
using System.Collections.Generic;

namespace Sync.Common.Entities.Policies.Rules
{
  public interface IRuleSet<out T> where T : PolicyRule
  {
    bool IsEmpty { get; }
    IEnumerable<T> GetPolicyRules();
  }
}
