/*
 * A policy scope holding one numeric client ID, set only in the constructor.
 */
namespace Sync.Common.Entities.Policies.Scopes
{
    public class ClientPolicyScope : PolicyScope
    {
        public ClientPolicyScope(long clientID)
        {
            this.ClientID = clientID;
        }

        public long ClientID { get; private set; }
    }
}
