/*
 * A File is a FileSystemObject that passes every constructor argument unchanged to its base.
 */
namespace Sync.Common.Entities.Files
{
    public class File : FileSystemObject
    {
        public File(string id, string path, bool isTrashed, string ownerPath, TrashInfo trashInfo = null)
            : base(id, path, isTrashed, ownerPath, trashInfo)
        {
        }
    }
}
