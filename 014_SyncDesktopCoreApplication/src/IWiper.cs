/*
 * Wipes data in one call. It takes the sync, data and update-storage folder paths, a client ID,
 * the effective policy and the user configuration.
 */
using Sync.Common.Entities.Policies;
using Sync.Desktop.Core.Configuration;

namespace Sync.Desktop.Core.Application {
	public interface IWiper {
		void WipeData(string syncFolderPath, string dataFolderPath, string clientUpdateDataStoragePath, string clientID, Policy effectivePolicy, UserConfiguration userConfiguration);
	}
}
