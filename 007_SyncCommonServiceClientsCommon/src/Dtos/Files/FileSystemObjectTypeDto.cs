/*
 * Unknown is first and so is the default zero, which the converter rejects.
 */
using Sync.Common.Entities.Files;

namespace Sync.Common.ServiceClients.Common.Dtos.Files
{
    public enum FileSystemObjectTypeDto
    {
        Unknown,
        File,
        Folder
    }
}
