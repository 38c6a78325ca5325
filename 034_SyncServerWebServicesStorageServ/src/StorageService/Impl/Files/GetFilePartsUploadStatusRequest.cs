/*
 * Sends a HEAD on the spooled item to get the state of a partly uploaded file. It returns the
 * upload's size, SHA-256, uploading client ID and key ID. The request always advertises encryption
 * support. A 404 is kept from the base error processing and mapped to null, meaning no spooled
 * upload is reported.
 */
using System;
using System.IO;
using System.Net;
using Sync.Common.Entities.FileSystem;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Files
{
    public class GetFilePartsUploadStatusRequest: ItemRequest<FileUploadInfo>
    {
        public GetFilePartsUploadStatusRequest( Uri baseUri, ServerPath itemServerPath )
            : base( baseUri, itemServerPath )
        { }

        protected override string ItemTypeUriPart
        {
            get { return "spooled"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Head; }
        }

        protected override WebHeaderCollection GetHeaders()
        {
            WebHeaderCollection result = base.GetHeaders();
            result.Add( "X-Encryption-Supported", "true" );
            return result;
        }
        
        /// <summary>
        /// Every status except 404 is passed on to the base handling.
        /// </summary>
        protected override void ProcessError( ServiceException exception )
        {
            if ( exception.HttpStatusCode != HttpStatusCode.NotFound )
                base.ProcessError( exception );
        }

        protected override FileUploadInfo ProcessResponse( HttpWebResponseWrapper httpResponse, Stream responseStream )
        {
            if( httpResponse.StatusCode == HttpStatusCode.NotFound )
                return null;

            // Both upload headers are required, while X-Key-ID and Content-Length are optional.
            StorageServiceClientUtils.RequireHeader( "X-Upload-SHA256", httpResponse.Headers );                 
            StorageServiceClientUtils.RequireHeader( "X-Upload-Client-ID", httpResponse.Headers );            
            
            string spooledFileSha256 = httpResponse.Headers["X-Upload-SHA256"];
            // new Guid throws FormatException when the header is not a valid GUID string.
            var spooledFileClientIDGuid = new Guid(httpResponse.Headers["X-Upload-Client-ID"]);
            // The length comes from Content-Length, or is 0 when that header is absent.
            return new FileUploadInfo(
                                        ( httpResponse.Headers[HttpResponseHeader.ContentLength] != null ) ?
                                        long.Parse( httpResponse.Headers[HttpResponseHeader.ContentLength] ) : 0,
                                        spooledFileSha256,
                                        spooledFileClientIDGuid )
                                        {
                                            CryptoKeyID = httpResponse.Headers["X-Key-ID"]
                                        };

        }
    }
}
