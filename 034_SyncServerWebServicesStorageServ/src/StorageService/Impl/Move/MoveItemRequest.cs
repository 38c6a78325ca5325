/*
 * Moves or renames an item with a PATCH under the "objects" item type for its current path; the
 * JSON body holds the new path. If an expected current revision is given, it is sent as an
 * X-If-Revision header.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Move
{
    using System;
    using System.IO;
    using System.Net;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;
    using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto;

    public class MoveItemRequest : ItemRequest<EmptyResponse>
    {
        public MoveItemRequest(Uri baseUri, ServerPath path, ServerPath newPath, long? expectedCurrentRevision)
            : base(baseUri, path)
        {
            // Only the destination is checked here. WriteRequestBody needs it to be non-null when
            // it calls ToString.
            Guard.NotNull(newPath, "newPath");
            this.NewPath = newPath;
            this.ExpectedCurrentRevision = expectedCurrentRevision;
        }

        public ServerPath NewPath { get; private set; }

        /// <summary>
        /// This property has a public setter, so it can still be changed after construction, before
        /// the headers are built.
        /// </summary>
        public long? ExpectedCurrentRevision { get; set; }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Patch; }
        }

        protected override string ContentType
        {
            get { return "application/json; charset=utf-8"; }
        }

        protected override string ItemTypeUriPart 
        {
            get { return "objects"; }
        }

        /// <summary>
        /// This method creates common collection of properties to be used.
        /// </summary>
        /// <returns>
        /// Generated headers collection.
        /// </returns>
        protected override WebHeaderCollection GetHeaders()
        {
            WebHeaderCollection headers = base.GetHeaders();

            // Example: a value of 42 adds the header X-If-Revision: 42, while null adds no header.
            if (this.ExpectedCurrentRevision.HasValue)
            {
                headers.Add("X-If-Revision", this.ExpectedCurrentRevision.Value.ToString());
            }

            return headers;
        }

        protected override void WriteRequestBody(Stream stream)
        {
            var dto = new MoveItemRequestDto
            {
                Path = this.NewPath.ToString()
            };
            JsonSerializationHelper.SerializeToStream(stream, dto);
        }
    }
}
