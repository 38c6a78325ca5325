/*
 * Takes a lock on one server path by sending a PUT under the "lock" item type, with no request
 * body and an EmptyResponse as the result.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Locks
{
    using System;

    using Sync.Common.Entities.FileSystem;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;

    public class PutLockRequest : ItemRequest<EmptyResponse>
    {
        public PutLockRequest(Uri baseUri, ServerPath itemServerPath)
            : base(baseUri, itemServerPath)
        {
        }

        protected override string ItemTypeUriPart
        {
            get { return "lock"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }
    }
}
