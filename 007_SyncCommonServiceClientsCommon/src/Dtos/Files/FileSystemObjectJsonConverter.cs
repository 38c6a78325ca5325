/*
 * Tells the base TypeJsonConverter which concrete DTO to create for a given
 * FileSystemObjectTypeDto value. File gives FileDto and Folder gives FolderDto. Unknown, or any
 * other value, throws ArgumentOutOfRangeException.
 */
using System;
using Sync.Common.Contracts;
using Newtonsoft.Json;
using Sync.Common.Dtos;

namespace Sync.Common.ServiceClients.Common.Dtos.Files
{
    public class FileSystemObjectJsonConverter : TypeJsonConverter<
        FileSystemObjectDto,
        FileSystemObjectTypeDto
        >
    {
        protected override FileSystemObjectDto CreateDto(FileSystemObjectTypeDto type)
        {
            switch (type)
            {
                case FileSystemObjectTypeDto.File:
                    return new FileDto();
                case FileSystemObjectTypeDto.Folder:
                    return new FolderDto();
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }
    }
}
