/*
 * Checks whether a folder exists with a HEAD request. A 404 is kept from the base error handling,
 * and ProcessResponse returns false for it and true for any other response it receives.
 */
using System;
using System.IO;
using System.Net;
using Sync.Common.Entities.FileSystem;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Folders
{
    public class FolderExistsRequest: ItemRequest<bool>
    {
        public FolderExistsRequest(Uri baseUri, ServerPath itemServerPath)
            : base(baseUri, itemServerPath)
        { }

        protected override string ItemTypeUriPart
        {
            get { return "folder"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Head; }
        }

        protected override bool ProcessResponse( HttpWebResponseWrapper httpResponse,
                                                 Stream responseStream )
        {
            // Any response other than a 404, including a null one, counts as the folder existing.
            if( httpResponse != null && httpResponse.StatusCode == HttpStatusCode.NotFound )
                return false;

            return true;
        }

        protected override void ParseError( WebException exception, HttpWebResponseWrapper httpResponse )
        {
            // Don't throw for HttpStatusCode.NotFound
            if( httpResponse != null && httpResponse.StatusCode == HttpStatusCode.NotFound )
                return;

            base.ParseError( exception, httpResponse );
        }
    }
}
