/*
 * Carries a user's name and display name, fixed at construction because both setters are private.
 */
namespace Sync.Desktop.Core.Application.Entities
{
    public class CurrentUserInfo
    {
        public CurrentUserInfo(string userName, string displayName)
        {
            UserName = userName;
            DisplayName = displayName;
        }

        /// <summary>
        /// Leaves both properties null.
        /// </summary>
        public CurrentUserInfo()
        {
        }

        public string UserName { get; private set; }
        public string DisplayName { get; private set; }
    }
}
