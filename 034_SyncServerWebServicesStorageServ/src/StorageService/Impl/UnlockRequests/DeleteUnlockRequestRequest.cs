/*
 * Withdraws one requester's unlock request on an item. It is a DELETE under the "unlock_requests"
 * item type for the item path, and the requester's identity is added as the requester_identity
 * query parameter.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.UnlockRequests
{
    using System;
    using System.Collections.Generic;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Entities.Identities;
    using Sync.Common.Utils;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;

    public class DeleteUnlockRequestRequest : ItemRequest<EmptyResponse>
    {
        public DeleteUnlockRequestRequest(Uri baseUri, ServerPath itemServerPath, GuidIdentity requesterIdentity)
            : base(baseUri, itemServerPath)
        {
            Guard.NotNull(requesterIdentity, "requesterIdentity");
            RequesterIdentity = requesterIdentity;
        }

        public GuidIdentity RequesterIdentity { get; private set; }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Delete; }
        }

        protected override string ItemTypeUriPart
        {
            get { return "unlock_requests"; }
        }

        protected override List<NameValue> GetQueryStringParameters()
        {
            List<NameValue> result = base.GetQueryStringParameters();

            // The base parameters are kept, and the identity's Value is appended after them.
            result.Add(new NameValue("requester_identity", RequesterIdentity.Value));

            return result;
        }
    }
}
