/*
 * A file-system object of folder kind that adds nothing to its base.
 */
namespace Sync.Common.Entities.Files
{
    public class Folder : FileSystemObject
    {
        public Folder(string id, string path, bool isTrashed, string ownerPath, TrashInfo trashInfo = null)
            : base(id, path, isTrashed, ownerPath, trashInfo)
        {
        }
    }
}
