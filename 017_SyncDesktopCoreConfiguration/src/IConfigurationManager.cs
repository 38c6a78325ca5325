using System;
using Sync.Common.Entities;

namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// The configuration manager allows for the updating of various configuration pieces,
    /// the forcing of a load or save operation of the configuration,
    /// and the ability to be notified of a refresh operation.
    /// </summary>
    public interface IConfigurationManager : IConfigurationProvider
    {
        event EventHandler LocalConfigurationUpdated;
        void LoadLocalConfiguration();
        void SetServiceConfiguration(ServiceConfiguration serviceConfiguration);
        void ResetServiceConfiguration();
        void SetUserConfiguration(UserConfiguration userConfiguration);
        void SaveLocalConfiguration();
        void SetSyncFolderPath(string path);
        void SetNotificationsEnabled(bool areNotificationsEnabled);
        void SetProductTipsEnabled(bool areProductTipsEnabled);
        void SetSpeedLimits(SpeedLimits speedLimits);
        void DropLocalConfiguration();
    }

}
