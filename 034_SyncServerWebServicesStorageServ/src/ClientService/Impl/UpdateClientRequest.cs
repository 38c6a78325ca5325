/*
 * Authenticated PUT of a client's description to client/{ID} under the base URI. The entity is
 * checked for null at construction and kept. When the request is sent, its type, version, device,
 * OS and details are copied into a ClientDto and written as JSON. The reply is read as
 * EmptyResponse.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;
using System;
using System.IO;

namespace Sync.Server.WebServices.StorageService.Client.ClientService.Impl
{

    public class UpdateClientRequest : RequestWithToken<EmptyResponse>
    {
        private readonly Sync.Common.Entities.Client client;

        public UpdateClientRequest(Uri baseUri, Sync.Common.Entities.Client client) : base(baseUri)
        {
            Guard.NotNull(client, "client");

            this.client = client;
        }

        protected override string ContentType
        {
            get { return RequestContentType.Json; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }

        protected override Uri GetUri()
        {
            // The ID is placed in the path as formatted by string.Format, so an ID of 42 gives
            // client/42.
            return GetUriFromRelative(string.Format("{0}/{1}", "client", client.ID));
        }

        protected override void WriteRequestBody(Stream stream)
        {
            // Null fields are left out of the JSON by the DTO's attributes, so the server receives
            // only the fields that are set.
            var requestBody =
                new ClientDto
                {
                    Type = client.Type,
                    Version = client.Version,
                    DeviceName = client.DeviceName,
                    DeviceModel = client.DeviceModel,
                    OSType = client.OSType,
                    OSVersion = client.OSVersion,
                    Details = client.Details
                };

            JsonSerializationHelper.SerializeToStream(stream, requestBody);
        }
    }
}
