/*
 * Kinds of file space events, from files and folders to commands.
 */
namespace Sync.Common.Entities.Events.FileSpace
{
	public enum EventType
	{
		File,
		Folder,
    Permission,
		Link,
    Lock,
    Comment,
    UnlockRequest,
    Command
	}
}
