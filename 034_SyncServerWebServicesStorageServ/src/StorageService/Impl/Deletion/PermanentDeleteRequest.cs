/*
 * Issues a DELETE for a single item path under the "deleted" address part and expects an empty
 * reply. Unlike the batch request, it always sends X-Force-Delete: true, with no option to leave
 * it out.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Deletion
{
    using System;
    using System.Net;

    using Sync.Common.Entities.FileSystem;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;

    public class PermanentDeleteRequest : ItemRequest<EmptyResponse>
    {
        public PermanentDeleteRequest(Uri baseUri, ServerPath path)
            : base(baseUri, path)
        {
        }

        protected override string ItemTypeUriPart
        {
            get { return "deleted"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Delete; }
        }

        protected override WebHeaderCollection GetHeaders()
        {
            var result = base.GetHeaders();

            result.Add("X-Force-Delete", "true");

            return result;
        }
    }
}
