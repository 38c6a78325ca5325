/*
 * Builds a DELETE request for a file item that is tied to a known hash when one is given and
 * forced otherwise.
 */
using System;
using System.Net;
using Sync.Common.Entities.FileSystem;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Files
{
    public class DeleteFileRequest: ItemRequest<EmptyResponse>
    {
        public DeleteFileRequest( Uri baseUri, ServerPath itemServerPath, string lastSyncHash )
            : base( baseUri, itemServerPath )
        {
            LastSyncHash = lastSyncHash;
        }

        public string LastSyncHash { get; private set; }

        protected override string ItemTypeUriPart
        {
            get { return "file"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Delete; }
        }

        protected override WebHeaderCollection GetHeaders()
        {
            WebHeaderCollection headers = base.GetHeaders();

            // A null or empty hash sends X-Force-Delete instead of If-Match, so the delete is no
            // longer tied to a matching server version.
            if( !String.IsNullOrEmpty( LastSyncHash ) )
                headers.Add( HttpRequestHeader.IfMatch, LastSyncHash );
            else
                headers.Add( "X-Force-Delete", "true" );

            return headers;
        }
    }
}
