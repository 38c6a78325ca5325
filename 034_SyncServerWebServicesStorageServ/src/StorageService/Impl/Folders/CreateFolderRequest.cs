/*
 * Describes a folder-creation call: an ItemRequest for one server path that is sent with PUT under
 * the "folder" item type and expects an EmptyResponse, so no response body is parsed here.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Folders
{
    using System;

    using Sync.Common.Entities.FileSystem;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;

    public class CreateFolderRequest : ItemRequest<EmptyResponse>
    {
        public CreateFolderRequest(Uri baseUri, ServerPath itemServerPath)
            : base(baseUri, itemServerPath)
        {
        }

        protected override string ItemTypeUriPart
        {
            get { return "folder"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }
    }
}
