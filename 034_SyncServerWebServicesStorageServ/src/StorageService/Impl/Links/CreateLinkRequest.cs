/*
 * Creates a link item at one server path that points to a target path. The request is a PUT under
 * the "link" item type. Its JSON body names the target and an optional synced-by-default flag, and
 * no response body is read.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Links
{
    using System;
    using System.IO;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;
    using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto;

    public class CreateLinkRequest : ItemRequest<EmptyResponse>
    {
        public CreateLinkRequest(Uri baseUri, ServerPath serverPath, ServerPath targetPath, bool? isSyncedByDefault)
            : base(baseUri, serverPath)
        {
            // The target must not be null because WriteRequestBody calls ToString on it; the
            // link's own path goes to the base constructor.
            Guard.NotNull(targetPath, "targetPath");
            this.TargetPath = targetPath;
            this.IsSyncedByDefault = isSyncedByDefault;
        }

        public ServerPath TargetPath { get; private set; }

        public bool? IsSyncedByDefault { get; private set; }

        protected override string ContentType
        {
            get { return "application/json; charset=utf-8"; }
        }

        protected override string ItemTypeUriPart
        {
            get { return "link"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }

        protected override void WriteRequestBody(Stream stream)
        {
            // A null IsSyncedByDefault is passed to the serializer unchanged. The body is JSON,
            // which matches the ContentType declared above.
            JsonSerializationHelper.SerializeToStream(
                stream, new CreateLinkRequestDto { TargetPath = this.TargetPath.ToString(), IsSyncedByDefault = this.IsSyncedByDefault });
        }
    }
}
