using Sync.Common.Entities;

namespace Sync.Desktop.Common.UI.ClientConfigurationAdapter
{
	/// <summary>
	/// The client settings that the tray shows and changes.
	/// </summary>
	public interface IClientConfigurationAdapter
	{
		SpeedLimits GetSpeedLimits();

		void SetSpeedLimits(SpeedLimits speedLimits);
	}
}
