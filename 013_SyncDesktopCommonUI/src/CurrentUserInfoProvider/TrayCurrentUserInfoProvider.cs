using Sync.Common.Contracts;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Configuration;

namespace Sync.Desktop.Common.UI.CurrentUserInfoProvider
{
	/// <summary>
	/// Gives the current user from the configuration of the core that runs in the tray's process.
	/// </summary>
	public class TrayCurrentUserInfoProvider : ICurrentUserInfoProvider
	{
		private readonly IConfigurationManager configurationManager;

		public TrayCurrentUserInfoProvider(IConfigurationManager configurationManager)
		{
			Guard.NotNull(configurationManager, "configurationManager");

			this.configurationManager = configurationManager;
		}

		public CurrentUserInfo CurrentUserInfo
		{
			get
			{
				var user = configurationManager.CurrentConfiguration.User;
				return user != null ? new CurrentUserInfo(user.UserName, user.DisplayName) : null;
			}
		}
	}
}
