/*
 * A policy scope holding one numeric user ID, set only in the constructor.
 */
namespace Sync.Common.Entities.Policies.Scopes
{
    public class UserPolicyScope : PolicyScope
    {
        public UserPolicyScope(long userID)
        {
            this.UserID = userID;
        }

        public long UserID { get; private set; }
    }
}
