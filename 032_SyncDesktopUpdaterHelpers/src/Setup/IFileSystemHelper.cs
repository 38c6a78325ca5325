/*
 * Directory creation and access-control changes that setup code performs on its working folders.
 */
namespace Sync.Desktop.Updater.Helpers.Setup
{
	public interface IFileSystemHelper
	{
		void EnsureDirectoryExists(string path);

		void AddDirectoryWritePermissionsToEveryone(string path);

		void SetDirectoryWritePermissionsToCurrentUserOnly(string path);
	}
}
