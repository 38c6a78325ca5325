/*
 * Scope that applies a policy to clients of one category, fixed at construction.
 */
namespace Sync.Common.Entities.Policies.Scopes
{
    public class ClientCategoryScope : PolicyScope
    {
        public ClientCategoryScope(ClientCategory clientCategory)
        {
            this.ClientCategory = clientCategory;
        }

        public ClientCategory ClientCategory { get; private set; }
    }
}
