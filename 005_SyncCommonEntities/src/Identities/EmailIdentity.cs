namespace Sync.Common.Entities.Identities
{
    /// <summary>
    /// Identifies a user by an e-mail address.
    /// </summary>
    public sealed class EmailIdentity : Identity
    {
        public EmailIdentity(string email)
            : base(email)
        {
        }
    }
}
