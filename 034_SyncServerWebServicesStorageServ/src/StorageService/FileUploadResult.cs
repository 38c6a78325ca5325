/*
 * Reports whether an upload completed and which version number it has, stored as given without
 * checks.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Server.WebServices.StorageService.Client.StorageService
{
    public class FileUploadResult
    {
        public FileUploadResult(bool isCompleted, int versionNumber)
        {
            IsCompleted = isCompleted;
            VersionNumber = versionNumber;
        }

        public bool IsCompleted { get; private set; }

        public int VersionNumber { get; private set; }
    }
}
