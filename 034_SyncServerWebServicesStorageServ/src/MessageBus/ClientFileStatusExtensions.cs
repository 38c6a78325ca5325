/*
 * Maps file statuses between the entity enum and the message bus dto enum in both directions, and
 * builds a report entity from a report dto. Both switches map Reading, Editing, Uploading and
 * PendingUpload by name and send every other value, Closed included, to Closed.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Server.WebServices.Common.Dto.Converters;
using Sync.Server.WebServices.Common.Dto.MessageBus;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus
{
    /// <summary>
    /// Converts the client file statuses to and from the message bus DTOs.
    /// </summary>
    public static class ClientFileStatusExtensions
    {
        public static ClientFileStatusDto ToClientFileStatus(this ClientFileStatus status)
        {
            switch (status)
            {
                case ClientFileStatus.Reading:
                    return ClientFileStatusDto.Reading;
                case ClientFileStatus.Editing:
                    return ClientFileStatusDto.Editing;
                case ClientFileStatus.Uploading:
                    return ClientFileStatusDto.Uploading;
                case ClientFileStatus.PendingUpload:
                    return ClientFileStatusDto.PendingUpload;
                default:
                    // Any value not listed above, such as an undefined integer cast to the enum,
                    // is reported as Closed.
                    return ClientFileStatusDto.Closed;
            }
        }

        public static ClientFileStatusReport ToClientFileStatusReport(this ClientFileStatusReportDto dto)
        {
            // A report with no user gives a null user, and one with no client gives Guid.Empty. A
            // client id that is not a GUID makes Guid.Parse throw FormatException, and a null id
            // makes it throw ArgumentNullException.
            return new ClientFileStatusReport(
                dto.User != null ? dto.User.ToEntity() : null,
                dto.Client != null ? Guid.Parse(dto.Client.ID) : Guid.Empty,
                dto.Path,
                ToEntity(dto.StatusDto),
                dto.FirstEditDate);
        }

        private static ClientFileStatus ToEntity(ClientFileStatusDto status)
        {
            switch (status)
            {
                case ClientFileStatusDto.Reading:
                    return ClientFileStatus.Reading;
                case ClientFileStatusDto.Editing:
                    return ClientFileStatus.Editing;
                case ClientFileStatusDto.Uploading:
                    return ClientFileStatus.Uploading;
                case ClientFileStatusDto.PendingUpload:
                    return ClientFileStatus.PendingUpload;
                default:
                    return ClientFileStatus.Closed;
            }
        }
    }
}
