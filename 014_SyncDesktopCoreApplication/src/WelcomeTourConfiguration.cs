/*
 * Holds the two choices a welcome tour edits: the sync folder path and the client category. Both
 * start from values read once in the constructor, from the configuration manager and the stored
 * application settings. Each setter updates the local field and then forwards the value to the
 * application service straight away. IsValid checks only the current folder path through the
 * startup validator; the category is never checked.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.MappingsValidation;
using Sync.Desktop.Core.Configuration;
using Sync.Common.Entities;

namespace Sync.Desktop.Core.Application
{
	public class WelcomeTourConfiguration
	{
		private readonly ISyncFolderPathStartupValidator syncFolderPathValidator;

		private readonly IDesktopApplicationService applicationService;

		private string syncFolderPath;

		private ClientCategory clientCategory;

        public WelcomeTourConfiguration(ISyncFolderPathStartupValidator syncFolderPathValidator, IDesktopApplicationService applicationService, 
			IApplicationSettingsManager applicationSettingsManager, IConfigurationManager configurationManager)
		{
            Guard.NotNull(syncFolderPathValidator, "syncFolderPathValidator");
            Guard.NotNull(applicationService, "applicationService");
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");
            Guard.NotNull(configurationManager, "configurationManager");

            this.syncFolderPathValidator = syncFolderPathValidator;
			this.applicationService = applicationService;

			// Settings are read only here, so later changes to the stored settings do not show in
			// ClientCategory.
			var settings = applicationSettingsManager.GetSettings();

			this.syncFolderPath = configurationManager.SyncFolderPath;
			this.clientCategory = settings.ClientCategory;
		}

		public ClientCategory ClientCategory
		{
			get
			{
				return this.clientCategory;
			}
		}

		public string SyncFolderPath
		{
			get
			{
				return this.syncFolderPath;
			}
		}

		public void SetSyncFolderPath(string path)
		{
			// The guard runs before any assignment, so a null or empty path changes neither the
			// field nor the service.
			Guard.NotNullOrEmpty(path, "path");
			
			this.syncFolderPath = path;
			// The field is set before this call, so if the service throws, SyncFolderPath already
			// holds the new path.
			this.applicationService.SetSyncFolderPath(path);
		}

		public void SetClientCategory(ClientCategory category)
		{
			// No guard here: any ClientCategory value, including one that is not defined, is
			// stored and forwarded.
			this.clientCategory = category;
			this.applicationService.SetClientCategory(category, true);
		}

		public void Commit()
		{
		}

		public bool IsValid()
		{
			// Validates the path held here: the configured path from construction, or the last
			// path passed to SetSyncFolderPath.
			return this.syncFolderPathValidator.IsValid(this.syncFolderPath);
		}
	}
}
