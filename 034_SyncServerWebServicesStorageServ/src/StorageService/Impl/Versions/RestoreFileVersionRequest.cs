/*
 * Restores an earlier version of a file with a POST under the "versions" item type for the file
 * path. The JSON body names the version number to restore.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Versions
{
    using System;
    using System.IO;

    using Sync.Common.Entities.FileSystem;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;
    using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto;

    public class RestoreFileVersionRequest : ItemRequest<EmptyResponse>
    {
        public RestoreFileVersionRequest(Uri baseUri, ServerPath itemServerPath, int versionNumber) 
            : base(baseUri, itemServerPath)
        {
            // The number is not range-checked here, so any int is sent as given.
            VersionNumber = versionNumber;
        }

        public int VersionNumber { get; private set; }

        protected override string ContentType
        {
            get { return "application/json; charset=utf-8"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Post; }
        }

        protected override string ItemTypeUriPart
        {
            get { return "versions"; }
        }

        protected override void WriteRequestBody(Stream stream)
        {
            // The number is wrapped in a DTO and serialized as JSON, which matches the ContentType
            // declared above.
            var dto = new RestoreFileVersionRequestDto(VersionNumber);
            JsonSerializationHelper.SerializeToStream(stream, dto);
        }
    }
}
