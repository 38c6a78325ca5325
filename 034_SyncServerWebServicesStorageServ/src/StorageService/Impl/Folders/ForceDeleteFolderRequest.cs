/*
 * Sends a DELETE for a folder item that always carries X-Force-Delete: true, unlike
 * DeleteFileRequest, which forces only when it has no hash to match.
 */
using System;
using System.Net;
using Sync.Common.Entities.FileSystem;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Folders
{
    public class ForceDeleteFolderRequest: ItemRequest<EmptyResponse>
    {
        public ForceDeleteFolderRequest(Uri baseUri, ServerPath itemServerPath):
            base( baseUri, itemServerPath )
        { }

        protected override string ItemTypeUriPart
        {
            get { return "folder"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Delete; }
        }
        protected override WebHeaderCollection GetHeaders()
        {
            WebHeaderCollection headers = base.GetHeaders();

            // Added unconditionally; no If-Match header is sent for folders.
            headers.Add("X-Force-Delete", "true");
            
            return headers;
        }
    }
}
