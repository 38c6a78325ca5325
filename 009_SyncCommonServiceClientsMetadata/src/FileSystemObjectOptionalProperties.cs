/*
 * Holds optional property flags for file system objects, here only TrashInfo.
 */
namespace Sync.Common.ServiceClients.Metadata
{
    public class FileSystemObjectOptionalProperties
    {
        public bool TrashInfo { get; set; }
    }
}
