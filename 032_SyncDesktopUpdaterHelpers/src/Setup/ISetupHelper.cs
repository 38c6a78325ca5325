/*
 * Setup steps: closing running application instances before an install, undoing that afterwards,
 * and preparing working folders.
 */
namespace Sync.Desktop.Updater.Helpers.Setup
{
	public interface ISetupHelper
	{
		void EnsureAllApplicationInstancesAreClosed();

		void RestartClosedApplications();

		void EnsureClientUpdateInfoFolderExists();

		void EnsureInstallerExtractionFolderExists();
	}
}
