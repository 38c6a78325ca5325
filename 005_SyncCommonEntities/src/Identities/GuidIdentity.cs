using System;

namespace Sync.Common.Entities.Identities
{
    /// <summary>
    /// Identifies a user by a GUID.
    /// </summary>
    public sealed class GuidIdentity : Identity
    {
        public GuidIdentity(Guid value)
            : base(value.ToString())
        {
            GuidValue = value;
        }

        /// <summary>
        /// Gets the GUID of the identity.
        /// </summary>
        public Guid GuidValue { get; private set; }
    }
}
