namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// Base class of the credentials the client signs in to the Sync Portal with.
    /// </summary>
    public abstract class Credentials
    {
        /// <summary>
        /// Indicates whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">Object to compare with current object.</param>
        /// <returns>Whether specified object is equal to current object.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as Credentials;
            return other != null && Equals(other);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current credentials.</returns>
        public abstract override int GetHashCode();

        /// <summary>
        /// Indicates whether the specified credentials are equal to these credentials.
        /// </summary>
        /// <param name="obj">Credentials to compare with these credentials.</param>
        /// <returns>Whether specified credentials are equal to these credentials.</returns>
        protected abstract bool Equals(Credentials obj);
    }
}
