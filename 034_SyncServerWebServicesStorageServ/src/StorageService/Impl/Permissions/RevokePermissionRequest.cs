/*
 * Removes a permission from an item with a DELETE to the permission address built by the
 * ItemRequest base; no request body is written here.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Permissions
{
    public class RevokePermissionRequest : ItemRequest<EmptyResponse>
    {
        /// <summary>
        /// The identity is optional. When it is null, the request carries only the base query
        /// parameters.
        /// </summary>
        public RevokePermissionRequest(Uri baseUri, ServerPath itemServerPath, Identity identity = null)
            : base(baseUri, itemServerPath)
        {
            Identity = identity;
        }

        public Identity Identity { get; private set; }

        protected override string ItemTypeUriPart
        {
            get { return "permission"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Delete; }
        }

        protected override List<NameValue> GetQueryStringParameters()
        {
            var result = base.GetQueryStringParameters();
            if (Identity != null)
            {
                result.Add(new NameValue("grantee", Identity.Value));
            }
            return result;
        }
    }
}
