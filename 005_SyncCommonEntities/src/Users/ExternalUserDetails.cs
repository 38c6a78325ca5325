/*
 * Immutable external user record of display name, password and service status; to change it, copy
 * it into a mutable Builder, set fields with chained With calls and call Build for a new instance.
 */
using Sync.Common.Contracts;

namespace Sync.Common.Entities.Users
{
    public class ExternalUserDetails
    {
        /// <summary>
        /// Leaves both strings null and ServiceStatus at its enum default.
        /// </summary>
        public ExternalUserDetails()
        {
        }

        /// <summary>
        /// Stores the values as given; unlike the copying Builder constructor, no argument is
        /// checked here.
        /// </summary>
        public ExternalUserDetails(string displayName, string password, UserServiceStatus serviceStatus)
        {
            DisplayName = displayName;
            Password = password;
            ServiceStatus = serviceStatus;
        }

        public string DisplayName { get; private set; }
        
        public string Password { get; private set; }

        public UserServiceStatus ServiceStatus { get; private set; }

        public static Builder GetBuilder()
        {
            return new Builder();
        }

        /// <summary>
        /// Returns a builder preloaded with this instance's values; changing the builder never
        /// alters this instance.
        /// </summary>
        public Builder ToBuilder()
        {
            return new Builder(this);
        }

        #region builder

        public class Builder
        {
            private string displayName;
            private string password;
            private UserServiceStatus serviceStatus;

            public Builder()
            {
            }

            /// <summary>
            /// Copies all three values, so Build with no changes yields an equal but separate
            /// instance.
            /// </summary>
            public Builder(ExternalUserDetails userDetails)
            {
                Guard.NotNull(userDetails, "userDetails");
                displayName = userDetails.DisplayName;
                password = userDetails.Password;
                serviceStatus = userDetails.ServiceStatus;
            }

            public Builder WithDisplayName(string displayName)
            {
                this.displayName = displayName;
                return this;
            }

            public Builder WithPassword(string password)
            {
                this.password = password;
                return this;
            }

            public Builder WithServiceStatus(UserServiceStatus serviceStatus)
            {
                this.serviceStatus = serviceStatus;
                return this;
            }

            /// <summary>
            /// Each call creates a new instance from the current fields; the builder stays usable
            /// and later With calls do not affect earlier results.
            /// </summary>
            public ExternalUserDetails Build()
            {
                return new ExternalUserDetails(displayName, password, serviceStatus);
            }
        }

        #endregion
    }
}
