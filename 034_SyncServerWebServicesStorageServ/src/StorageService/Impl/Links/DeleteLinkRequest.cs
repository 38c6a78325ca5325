/*
 * Removes the link at a server path with a DELETE under the "link" item type. It can also tell the
 * server that the matching local folder was deleted.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Links
{
    using System;
    using System.Collections.Generic;

    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Utils;
    using Sync.Common.Utils.Extensions;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;

    public class DeleteLinkRequest : ItemRequest<EmptyResponse>
    {
        /// <summary>
        /// Set once in the constructor and read only when the query parameters are built.
        /// </summary>
        private readonly bool localFolderDeleted;

        public DeleteLinkRequest(Uri baseUri, ServerPath serverPath, bool localFolderDeleted)
            : base(baseUri, serverPath)
        {
            this.localFolderDeleted = localFolderDeleted;
        }

        protected override string ItemTypeUriPart
        {
            get { return "link"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Delete; }
        }

        protected override List<NameValue> GetQueryStringParameters()
        {
            List<NameValue> queryStringParameters = base.GetQueryStringParameters();

            // The parameter is added only when the flag is true, so a false value sends nothing
            // rather than "false". The base parameters stay first in the list.
            if (this.localFolderDeleted)
            {
                queryStringParameters.Add(new NameValue("local_folder_deleted", this.localFolderDeleted.ToLowerString()));
            }

            return queryStringParameters;
        }
    }
}
