using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Desktop.Core.Configuration;

namespace Sync.Desktop.Common.UI.ClientConfigurationAdapter
{
	/// <summary>
	/// Reads and changes the client settings through the configuration of the core that runs in the tray's process.
	/// </summary>
	public class TrayClientConfigurationAdapter : IClientConfigurationAdapter
	{
		private readonly IConfigurationManager configurationManager;

		public TrayClientConfigurationAdapter(IConfigurationManager configurationManager)
		{
			Guard.NotNull(configurationManager, "configurationManager");

			this.configurationManager = configurationManager;
		}

		public SpeedLimits GetSpeedLimits()
		{
			return configurationManager.CurrentConfiguration.Client.SpeedLimits;
		}

		public void SetSpeedLimits(SpeedLimits speedLimits)
		{
			Guard.NotNull(speedLimits, "speedLimits");

			configurationManager.SetSpeedLimits(speedLimits);
		}
	}
}
