/*
 * Maps ClientUpdateInfo to its JSON DTO and back. The only conversion is ClientID, which goes
 * between Guid and string.
 */
using System;
using Sync.Desktop.Updater.Common.Entities;

namespace Sync.Desktop.Updater.Common.Dto {
    public static class ClientUpdateInfoExtensions {
        public static ClientUpdateInfoDto ToDto(this ClientUpdateInfo clientUpdateInfo) {
            return new ClientUpdateInfoDto {
                ClientID = clientUpdateInfo.ClientID.ToString(),
                OrganizationID = clientUpdateInfo.OrganizationID,
                UserIdentity = clientUpdateInfo.UserIdentity,
                TimeStamp = clientUpdateInfo.TimeStamp,
                UpdateServiceUrl = clientUpdateInfo.UpdateServiceUrl
            };
        }

        public static ClientUpdateInfo ToEntity(this ClientUpdateInfoDto dto) {
            // new Guid throws on a malformed client_id. The entity constructor's guards also
            // apply, so a DTO with an empty url or an organization_id of 0 or less fails here.
            return new ClientUpdateInfo(new Guid(dto.ClientID), dto.UserIdentity, dto.UpdateServiceUrl,  dto.OrganizationID, dto.TimeStamp);
        }
    }
}
