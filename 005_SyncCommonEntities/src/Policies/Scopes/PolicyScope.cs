namespace Sync.Common.Entities.Policies.Scopes
{
    /// <summary>
    ///     Represents a scope in which a policy rule can be enforced, could bea particular client, a subset belonging to a
    ///     category, or any other grouping criteria
    /// </summary>
    public abstract class PolicyScope
    {
        protected PolicyScope()
        {
            
        }
    }
}
