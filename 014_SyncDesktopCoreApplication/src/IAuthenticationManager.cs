/*
 * Authenticates Credentials synchronously and returns an AuthenticationResult.
 */
using Sync.Desktop.Core.Configuration;

namespace Sync.Desktop.Core.Application
{
    public interface IAuthenticationManager
    {
        AuthenticationResult AuthenticateWith(Credentials credentials);
    }
}
