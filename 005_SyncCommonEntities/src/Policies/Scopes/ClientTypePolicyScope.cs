/*
 * A policy scope holding one client type as text, stored as given by the constructor.
 */
namespace Sync.Common.Entities.Policies.Scopes
{
    public class ClientTypePolicyScope : PolicyScope
    {
        public ClientTypePolicyScope(string clientType)
        {
            this.ClientType = clientType;
        }

        public string ClientType { get; private set; }
    }
}
