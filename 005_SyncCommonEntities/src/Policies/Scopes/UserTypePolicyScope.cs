/*
 * A policy scope holding one user type as text, stored as given by the constructor.
 */
namespace Sync.Common.Entities.Policies.Scopes
{
    public class UserTypePolicyScope : PolicyScope
    {
        public UserTypePolicyScope(string userType)
        {
            this.UserType = userType;
        }

        public string UserType { get; private set; }
    }
}
