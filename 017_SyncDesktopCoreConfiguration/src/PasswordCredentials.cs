using System.Net;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// Password credentials for the Sync Portal.
    /// </summary>
    public sealed class PasswordCredentials : Credentials
    {
        private readonly NetworkCredential internalCredentials;

        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordCredentials"/> class.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="password">The user password.</param>
        public PasswordCredentials(string userName, string password)
        {
            Guard.NotNullOrEmpty(userName, "userName");
            Guard.NotNullOrEmpty(password, "password");

            internalCredentials = new NetworkCredential(userName, password);
        }

        /// <summary>
        /// Gets the user name provided in the credentials.
        /// </summary>
        public string UserName
        {
            get { return InternalCredentials.UserName; }
        }

        /// <summary>
        /// Gets the Network credentails object (used when connecting to the service).
        /// </summary>
        public NetworkCredential InternalCredentials
        {
            get { return internalCredentials; }
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="PasswordCredentials"/>.</returns>
        public override int GetHashCode()
        {
            return internalCredentials.UserName.GetHashCode();
        }

        /// <summary>
        /// Indicates whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">Object to compare with current object.</param>
        /// <returns>Whether specified object is equal to current object.</returns>
        protected override bool Equals(Credentials obj)
        {
            var other = obj as PasswordCredentials;
            return other != null && this.Equals(other);
        }

        private bool Equals(PasswordCredentials other)
        {
            return object.Equals(internalCredentials.UserName, other.internalCredentials.UserName) && object.Equals(internalCredentials.Password, other.internalCredentials.Password);
        }
    }
}
