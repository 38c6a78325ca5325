/*
 * A settings contract that adds or updates string key/value pairs in one call and resets the
 * temporary settings in another.
 */
using System.Collections.Generic;

namespace Sync.Desktop.Core.Application
{
    public interface IApplicationDataFolderBasedSettingsManager
    {
        void AddOrUpdateSettings(IDictionary<string, string> additionalSettings);
        void ResetTemporarySettings();
    }
}
