/*
 * Supplies the base TypeJsonConverter with a new, empty concrete server task DTO for a type value.
 * Only RestoreFile and TrashFile are handled; any other value throws ArgumentOutOfRangeException.
 */
using System;
using Sync.Common.Dtos;

namespace Sync.Common.ServiceClients.Common.Dtos.ServerTasks
{
    public class ServerTaskJsonConverter : TypeJsonConverter<ServerTaskDto, ServerTaskTypeDto>
    {
        protected override ServerTaskDto CreateDto(ServerTaskTypeDto type)
        {
            switch (type)
            {
                case ServerTaskTypeDto.RestoreFile:
                    return new RestoreFileServerTaskDto();
                case ServerTaskTypeDto.TrashFile:
                    return new TrashFileServerTaskDto();
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }
    }
}
