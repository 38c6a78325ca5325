/*
 * Translates a file system entry type from its DTO enum into the entity enum, accepting only File
 * and Folder.
 */
using System;
using Sync.Common.Entities.FileSystem;

namespace Sync.Common.ServiceClients.Common.Dtos
{
    public static class FileSystemEntryTypeExtensions
    {
        public static FileSystemEntryType ToEntity(this FileSystemEntryTypeDto type)
        {
            switch (type)
            {
                case FileSystemEntryTypeDto.File:
                    return FileSystemEntryType.File;
                case FileSystemEntryTypeDto.Folder:
                    return FileSystemEntryType.Folder;
                // Any other value, such as an undefined integer cast to the enum, throws here
                // rather than being treated as a file or folder.
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }
    }
}
