/*
 * Exposes one user ID, typed as a GuidIdentity, to consumers of this service.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using Sync.Common.Entities.Identities;

    public interface IUserIdentityProvider
    {
        GuidIdentity UserID { get; }
    }
}
