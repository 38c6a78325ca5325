using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Common.UI.CurrentUserInfoProvider
{
	public interface ICurrentUserInfoProvider
	{
		/// <summary>
		/// The user the client is logged in as, or null while no user is known.
		/// </summary>
		CurrentUserInfo CurrentUserInfo { get; }
	}
}
