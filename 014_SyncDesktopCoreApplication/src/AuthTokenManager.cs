/*
 * Configures the base token manager with a fixed 1000-day token expiration period.
 */
using System;

using Sync.Server.WebServices.StorageService.Client.Common.Authentication;

namespace Sync.Desktop.Core.Application
{
	public class AuthTokenManager : DefaultAuthTokenManager
	{
		public AuthTokenManager() : base(DefaultTokenExpirationPeriod)
		{
		}
		private static readonly TimeSpan DefaultTokenExpirationPeriod = TimeSpan.FromDays(1000);
	}
}
