using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// One time access code credential for the Sync Portal.
    /// </summary>
    public sealed class OneTimeAccessCodeCredentials : Credentials
    {
        private readonly string accessCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="OneTimeAccessCodeCredentials"/> class.
        /// </summary>
        /// <param name="accessCode">The access code.</param>
        public OneTimeAccessCodeCredentials(string accessCode)
        {
            Guard.NotNullOrEmpty(accessCode, "accessCode");
            this.accessCode = accessCode;
        }

        /// <summary>
        /// Gets the access code.
        /// </summary>
        public string AccessCode
        {
            get { return accessCode; }
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current System.Object.</returns>
        public override int GetHashCode()
        {
            return accessCode.GetHashCode();
        }

        /// <summary>
        /// Indicates whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">Object to compare with current object.</param>
        /// <returns>Whether specified object is equal to current object.</returns>
        protected override bool Equals(Credentials obj)
        {
            var other = obj as OneTimeAccessCodeCredentials;
            return other != null && this.Equals(other);
        }

        private bool Equals(OneTimeAccessCodeCredentials other)
        {
            return accessCode.Equals(other.accessCode);
        }
    }
}
