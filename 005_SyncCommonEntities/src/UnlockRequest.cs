/*
 * Records a request to unlock a file: the server path of the locked file plus the requester's
 * identity and display name. The constructor requires the path and the identity but lets the
 * display name be null. Equality, hashing and ToString follow that split by null-checking only the
 * display name. The == and != operators route through Equals(object), which requires the exact
 * same runtime type before the field comparison runs.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities
{
    /// <summary>
    /// Represents a request for unlocking a locked file by administrator.
    /// </summary>
    public class UnlockRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnlockRequest"/> class.
        /// </summary>
        /// <param name="path">The server path of a locked file.</param>
        /// <param name="requesterIdentity">The identity of a user requesting unlock.</param>
        /// <param name="requesterDisplayName">The display name of a user requesting unlock.</param>
        public UnlockRequest(ServerPath path, GuidIdentity requesterIdentity, string requesterDisplayName)

        {
            // GetHashCode and the protected Equals call methods on the path and the identity with
            // no null check, so these checks are what keep those calls off null references.
            Guard.NotNull(path, nameof(path));
            Guard.NotNull(requesterIdentity, nameof(requesterIdentity));
            Path = path;
            RequesterIdentity = requesterIdentity;
            // The display name is stored unchecked and may be null or empty.
            RequesterDisplayName = requesterDisplayName;
        }

        /// <summary>
        /// Gets the server path of a locked file.
        /// </summary>
        public ServerPath Path { get; private set; }

        /// <summary>
        /// Gets the identity of a user requesting unlock.
        /// </summary>
        public GuidIdentity RequesterIdentity { get; private set; }

        /// <summary>
        /// Gets the display name of a user requesting unlock.
        /// </summary>
        public string RequesterDisplayName { get; private set; }

        #region Comparison

        /// <summary>
        /// Determines whether two <see cref="UnlockRequest"/> specified events have the same value.
        /// </summary>
        /// <param name="left">The first <see cref="UnlockRequest"/> instance.</param>
        /// <param name="right">The second <see cref="UnlockRequest"/> instance.</param>
        /// <returns><c>true</c> if value of <paramref name="left"/> is the same as the value of <paramref name="right"/>; otherwise, <c>false</c>.</returns>
        public static bool operator ==(UnlockRequest left, UnlockRequest right)
        {
            // object.Equals settles the null cases before the override runs, so == works with null
            // operands.
            return Equals(left, right);
        }

        /// <summary>
        /// Determines whether two <see cref="UnlockRequest"/> specified events have different values.
        /// </summary>
        /// <param name="left">The first <see cref="UnlockRequest"/> instance.</param>
        /// <param name="right">The second <see cref="UnlockRequest"/> instance.</param>
        /// <returns><c>true</c> if value of <paramref name="left"/> is different from the value of <paramref name="right"/>; otherwise, <c>false</c>.</returns>
        public static bool operator !=(UnlockRequest left, UnlockRequest right)
        {
            return !Equals(left, right);
        }
        #endregion

        #region Object overrides

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this
        /// instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // A null argument is answered before GetType is called on it.
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Only the same runtime type can be equal, so a derived request with identical values
            // does not match.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((UnlockRequest)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // The path hash is multiplied by 397 and XORed with the identity hash; that result
                // is then multiplied by 397 and XORed with the display name hash, or with 0 when
                // the name is null. Unchecked lets the multiplications wrap.
                return (Path.GetHashCode() * 397 ^ RequesterIdentity.GetHashCode()) * 397 ^ (RequesterDisplayName != null ? RequesterDisplayName.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Formats the UnlockRequest object as a string for logging purposes.
        /// </summary>
        public override string ToString()
        {
            // The path and the identity appear through their own ToString. A null display name
            // prints as empty text.
            return $"Path: {Path}, RequesterIdentity: {RequesterIdentity}, RequesterDisplayName: {RequesterDisplayName}";
        }

        /// <summary>
        /// Indicates whether the current <see cref="UnlockRequest"/> instance is equal to another <see cref="UnlockRequest"/> instance.
        /// </summary>
        /// <param name="other">An <see cref="UnlockRequest"/> instance to compare with this instance.</param>
        /// <returns><c>true</c> if the current instance is equal to the <paramref name="other"/> parameter; otherwise, <c>false</c>.</returns>
        protected bool Equals(UnlockRequest other)
        {
            // The path and the identity use their own Equals. The display name uses ordinal
            // string.Equals, so two names that differ only in case make the requests unequal, and
            // two nulls count as equal.
            return Path.Equals(other.Path) && RequesterIdentity.Equals(other.RequesterIdentity) &&
                   string.Equals(RequesterDisplayName, other.RequesterDisplayName);
        }
        #endregion
    }
}
