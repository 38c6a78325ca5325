using System.Collections.Generic;

using Sync.Common.Entities.Policies.Rules;
using Sync.Common.Entities.Policies.Scopes;

namespace Sync.Common.Entities.Policies
{
    /// <summary>
    /// A policy an administrator defined, with its ID, name and the scope it applies to.
    /// </summary>
    public class AdminPolicy : Policy
    {
        public AdminPolicy(long? id, string displayName, PolicyScope scope, IEnumerable<PolicyRule> rules)
            : base(rules)
        {
            ID = id;
            DisplayName = displayName;
            Scope = scope;
        }

        public long? ID { get; private set; }

        public string DisplayName { get; private set; }

        public PolicyScope Scope { get; private set; }
    }
}
