/*
 * Maps the wire action enum to the entity action enum for the event converters. An unmapped value
 * stops conversion with an exception.
 */
namespace Sync.Server.WebServices.Common.Dto.Converters
{
    using System;

    using Sync.Common.Entities.FileSystem;

    public static class ServerEventActionExtensions
    {
        public static ServerEventAction ToEntity(this ServerEventActionDto action)
        {
            switch (action)
            {
                case ServerEventActionDto.Created:
                    return ServerEventAction.Created;
                case ServerEventActionDto.Deleted:
                    return ServerEventAction.Deleted;
                case ServerEventActionDto.Updated:
                    return ServerEventAction.Updated;
                case ServerEventActionDto.Restored:
                    return ServerEventAction.Restored;
                case ServerEventActionDto.Moved:
                    return ServerEventAction.Moved;
                default:
                    // Only five actions map. Expired, which permission events receive, lands here
                    // and throws, so the permission converter matches Expired directly on the DTO
                    // value.
                    throw new ArgumentOutOfRangeException("action");
            }
        }
    }
}
