using Sync.Common.Contracts;
using Sync.Common.Entities;

namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// Authentication token-based credentials for the Sync Portal.
    /// </summary>
    public sealed class TokenCredentials : Credentials
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TokenCredentials"/> class.
        /// </summary>
        /// <param name="token">The access token.</param>
        public TokenCredentials(AccessToken token)
        {
            Guard.NotNull(token, "token");
            this.token = token;
        }

        /// <summary>
        /// Gets the access token.
        /// </summary>
        public AccessToken Token
        {
            get { return token; }
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="TokenCredentials"/>.</returns>
        public override int GetHashCode()
        {
            return token.GetHashCode();
        }

        /// <summary>
        /// Indicates whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">Object to compare with current object.</param>
        /// <returns>Whether specified object is equal to current object.</returns>
        protected override bool Equals(Credentials obj)
        {
            var other = obj as TokenCredentials;
            return other != null && Equals(other);
        }

        private bool Equals(TokenCredentials other)
        {
            return token.Equals(other.token);
        }

        private readonly AccessToken token;
    }
}
