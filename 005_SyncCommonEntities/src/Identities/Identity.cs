using Sync.Common.Contracts;

using System;

namespace Sync.Common.Entities.Identities
{
    /// <summary>
    /// Identifies a user: by a GUID (<see cref="GuidIdentity"/>) or by an e-mail address (<see cref="EmailIdentity"/>).
    /// </summary>
    public abstract class Identity : IEquatable<Identity>
    {
        protected Identity(string value)
        {
            Guard.NotNullOrWhitespace(value, "value");
            Value = value;
        }

        /// <summary>
        /// Gets the string form of the identity, as the server writes it.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Creates the identity that the specified string stands for: a GUID gives a <see cref="GuidIdentity"/>,
        /// any other text an <see cref="EmailIdentity"/>.
        /// </summary>
        public static Identity Create(string value)
        {
            Guard.NotNullOrWhitespace(value, "value");

            Guid guid;
            if (Guid.TryParse(value, out guid))
            {
                return new GuidIdentity(guid);
            }

            return new EmailIdentity(value);
        }

        public bool Equals(Identity other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            return GetType() == other.GetType() && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Identity);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Value);
        }

        public static bool operator ==(Identity left, Identity right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Identity left, Identity right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
