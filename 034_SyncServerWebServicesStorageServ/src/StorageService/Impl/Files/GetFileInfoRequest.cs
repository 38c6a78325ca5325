/*
 * Sends a HEAD for a file item, optionally pinned to a hash, and reads the file's metadata from
 * the response headers. A 404 is kept away from the base error handling, and ProcessResponse maps
 * a 404 response to null instead of file info.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Files
{
    public class GetFileInfoRequest: ItemRequest<ServerFileInfo>
    {
        public GetFileInfoRequest( Uri baseUri, ServerPath itemServerPath, string hash )
            : base( baseUri, itemServerPath )
        {
            Hash = hash;
        }

        public string Hash { get; private set; }

        protected override string ItemTypeUriPart
        {
            get { return "file"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Head; }
        }

        /// <summary>
        /// Adds sha256 only for a non-empty hash; a null or empty hash leaves the query as the base
        /// builds it.
        /// </summary>
        protected override List<NameValue> GetQueryStringParameters()
        {
            List<NameValue> result = base.GetQueryStringParameters();

            if( !String.IsNullOrEmpty( Hash ) )
                result.Add( new NameValue( "sha256", Hash ) );

            return result;
        }

        /// <summary>
        /// Only a 404 bypasses the base error handling; any other status, or a null response, goes
        /// to base.ParseError.
        /// </summary>
        protected override void ParseError( WebException exception, HttpWebResponseWrapper httpResponse )
        {
            // Don't throw for HttpStatusCode.NotFound

            if( httpResponse != null && httpResponse.StatusCode == HttpStatusCode.NotFound )
                return;
                
            base.ParseError( exception, httpResponse );
        }

        protected override ServerFileInfo ProcessResponse( HttpWebResponseWrapper httpResponse, Stream responseStream )
        {
            // Return null for HttpStatusCode.NotFound
            if( httpResponse != null && httpResponse.StatusCode == HttpStatusCode.NotFound )
                return null;

            // Every response other than a 404 is parsed from its headers, so Last-Modified and
            // ETag are required here.
            return FileInfoHelper.GetFileInfo( httpResponse.Headers, ItemServerPath );
        }
    }
}
