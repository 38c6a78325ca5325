/*
 * Maps client records between the entity and its DTO in both directions. The ID travels as a
 * string, and the category is mapped only when one is present.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Dtos;
using Sync.Common.Entities;

namespace Sync.Common.ServiceClients.Common.Dtos
{
    public static class ClientExtensions
    {
        public static ClientDto ToDto(this Client client)
        {
            Guard.NotNull(client, "client");

            // Only the ID, type, version, device, OS, category and details fields are written.
            // Display names, user identity and last activity date stay unset here, so a round trip
            // through ToEntity comes back without them.
            return new ClientDto
            {
                ID = client.ID.ToString(),
                Type = client.Type,
                Version = client.Version,
                DeviceName = client.DeviceName,
                DeviceModel = client.DeviceModel,
                OSType = client.OSType,
                OSVersion = client.OSVersion,
                Category = client.ClientCategory?.ToDto(),
                Details = client.Details,
            };
        }
        
        public static Client ToEntity(this ClientDto clientDto)
        {
            Guard.NotNull(clientDto, "clientDto");

            // Guid.Parse throws if ID is null or is not a GUID, so the DTO must carry a valid
            // identifier. A missing Category becomes a null ClientCategory, not a default
            // category.
            return new Client(
                Guid.Parse(clientDto.ID),
                clientDto.Type,
                clientDto.Version,
                clientDto.DeviceName,
                clientDto.DeviceModel,
                clientDto.OSType,
                clientDto.OSVersion,
                clientDto.Details,
                clientDto.OSDisplayName,
                clientDto.UserDisplayName,
                clientDto.UserIdentity,
                clientDto.LastActivityDate,
                clientDto.Category.HasValue ?
                    clientDto.Category.Value.ToEntity() : (ClientCategory?)null);
        }
    }
}
