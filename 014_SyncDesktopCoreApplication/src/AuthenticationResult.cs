/*
 * Wraps the access token from a successful authentication; it is checked with Guard.NotNull and
 * read-only afterwards.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities;

namespace Sync.Desktop.Core.Application
{
    public class AuthenticationResult
	{
		public AuthenticationResult(AccessToken accessToken)
		{
            Guard.NotNull(accessToken, "accessToken");

            this.AccessToken = accessToken;
		}

		public AccessToken AccessToken { get; private set; }
	}
}
