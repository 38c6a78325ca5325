/*
 * Issues a PUT for a single item path under the "restored" address part, with no headers or body
 * of its own, and expects an empty reply.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Deletion
{
    using System;

    using Sync.Common.Entities.FileSystem;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;

    public class RestoreDeletedRequest : ItemRequest<EmptyResponse>
    {
        public RestoreDeletedRequest(Uri baseUri, ServerPath path)
            : base(baseUri, path)
        {
        }

        protected override string ItemTypeUriPart
        {
            get { return "restored"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }
    }
}
