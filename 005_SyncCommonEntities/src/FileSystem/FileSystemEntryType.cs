/*
 * Tells whether a file system entry is a file or a folder.
 */
namespace Sync.Common.Entities.FileSystem
{
	public enum FileSystemEntryType
	{
		File,
		Folder
	}
}
