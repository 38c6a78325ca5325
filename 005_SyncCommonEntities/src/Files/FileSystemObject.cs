/*
 * Holds the ID, path, trash flag, owner path and optional trash details of a file or folder for
 * its subclasses.
 */
using Sync.Common.Contracts;

namespace Sync.Common.Entities.Files
{
    /// <summary>
    /// A file or a folder as the metadata service knows it.
    /// </summary>
    public abstract class FileSystemObject
    {
        protected FileSystemObject(string id, string path, bool isTrashed, string ownerPath, TrashInfo trashInfo = null)
        {
            // Only the ID is checked, and it must be neither null nor empty; path, owner path and
            // trash info may be null.
            Guard.NotNullOrEmpty(id, "id");

            ID = id;
            Path = path;
            IsTrashed = isTrashed;
            OwnerPath = ownerPath;
            TrashInfo = trashInfo;
        }

        public string ID { get; private set; }

        public string Path { get; private set; }

        public bool IsTrashed { get; private set; }

        public string OwnerPath { get; private set; }

        public TrashInfo TrashInfo { get; private set; }
    }
}
