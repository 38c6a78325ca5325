/*
 * Holds a token string plus an optional time it was obtained and an optional lifetime, and never
 * changes after construction. Equality and the hash code both use the same three values, so the ==
 * and != operators, Equals(object) and the typed Equals all agree, and instances can be used as
 * dictionary keys. The one-argument constructor leaves both timing values null. A token built that
 * way therefore never equals one with the same string built with timing, because a null timing
 * value only matches another null.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Common.Entities
{
    /// <summary>
    /// Represents an instance of an access token.
    /// </summary>
    public sealed class AccessToken : IEquatable<AccessToken>
    {
        /// <summary>
        /// Gets the token string.
        /// </summary>
        public string Token { get; }

        /// <summary>
        /// Gets the UTC timestamp when the token was obtained, if available.
        /// </summary>
        public DateTimeOffset? ObtainedAt { get; }

        /// <summary>
        /// Gets the duration after which the token expires, if available.
        /// </summary>
        public TimeSpan? ExpiresIn { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessToken"/> class.
        /// </summary>
        /// <param name="token">The token string.</param>
        public AccessToken(string token)
        {
            // The token is checked before anything is stored. With this constructor ObtainedAt and
            // ExpiresIn stay null.
            Guard.NotNullOrEmpty(token, nameof(token));
            Token = token;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessToken"/> class.
        /// </summary>
        /// <param name="token">The token string.</param>
        /// <param name="obtainedAt">The UTC timestamp when the token was obtained.</param>
        /// <param name="expiresIn">The duration after which the token expires.</param>
        public AccessToken(string token, DateTimeOffset obtainedAt, TimeSpan expiresIn)
        {
            Guard.NotNullOrEmpty(token, nameof(token));
            Token = token;
            // Both timing values are stored as given, with no range check, so a zero or negative
            // lifetime is kept unchanged.
            ObtainedAt = obtainedAt;
            ExpiresIn = expiresIn;
        }

        #region Comparison

        /// <summary>
        /// Determines whether two <see cref="AccessToken"/> specified instances have the same value.
        /// </summary>
        /// <param name="left">The first <see cref="AccessToken"/> instance.</param>
        /// <param name="right">The second <see cref="AccessToken"/> instance.</param>
        /// <returns><c>true</c> if value of <paramref name="left"/> is the same as the value of <paramref name="right"/>; otherwise, <c>false</c>.</returns>
        public static bool operator ==(AccessToken left, AccessToken right)
        {
            // The static object.Equals returns true for two nulls and false for a single null
            // before it calls the Equals(object) override, so neither operator dereferences a null
            // operand.
            return Equals(left, right);
        }

        /// <summary>
        /// Determines whether two <see cref="AccessToken"/> specified instances have different values.
        /// </summary>
        /// <param name="left">The first <see cref="AccessToken"/> instance.</param>
        /// <param name="right">The second <see cref="AccessToken"/> instance.</param>
        /// <returns><c>true</c> if value of <paramref name="left"/> is different from the value of <paramref name="right"/>; otherwise, <c>false</c>.</returns>
        public static bool operator !=(AccessToken left, AccessToken right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Indicates whether the current <see cref="AccessToken"/> instance is equal to another <see cref="AccessToken"/> instance.
        /// </summary>
        /// <param name="other">An <see cref="AccessToken"/> instance to compare with this instance.</param>
        /// <returns><c>true</c> if the current instance is equal to the <paramref name="other"/> parameter; otherwise, <c>false</c>.</returns>
        public bool Equals(AccessToken other)
        {
            // A null argument to the typed overload is answered here, because the field comparison
            // below reads other's members.
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Nullable Equals treats two nulls as equal, so two tokens without timing match on the
            // string alone. The string comparison is ordinal and case-sensitive, so "Abc" and
            // "abc" are different tokens.
            return string.Equals(Token, other.Token) &&
                   ObtainedAt.Equals(other.ObtainedAt) &&
                   ExpiresIn.Equals(other.ExpiresIn);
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
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The class is sealed, so the is check alone excludes every other type and the cast
            // that follows cannot fail.
            return obj is AccessToken && Equals((AccessToken)obj);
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
                // Folds the same three values that Equals compares, and unchecked lets the
                // multiplications wrap. Nullable GetHashCode gives 0 for null, so a token without
                // timing hashes to ((h * 397) ^ 0) * 397 ^ 0, which is just the string hash h
                // times 397 times 397.
                return (((Token != null ? Token.GetHashCode() : 0) * 397) ^ ObtainedAt.GetHashCode()) * 397 ^ ExpiresIn.GetHashCode();
            }
        }

        #endregion
    }
}
