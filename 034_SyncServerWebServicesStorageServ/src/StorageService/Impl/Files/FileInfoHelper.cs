/*
 * Turns the headers of a file response into a ServerFileInfo for the given path; the download and
 * file-info requests use it.
 */
using System;
using System.Net;
using System.Globalization;
using Sync.Common.Entities.FileSystem;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Files
{
    public static class FileInfoHelper
    {
        public static ServerFileInfo GetFileInfo( WebHeaderCollection headers, ServerPath serverPath )
        {
            // Last-Modified and ETag are checked before they are parsed; Content-Length and
            // X-Key-ID are optional.
            StorageServiceClientUtils.RequireHeader( HttpResponseHeader.LastModified, headers );
            StorageServiceClientUtils.RequireHeader( HttpResponseHeader.ETag, headers );

            // Parsed against the RFC 1123 formats with the invariant culture; AssumeUniversal
            // together with AdjustToUniversal yields a DateTime of kind Utc.
            DateTime lastWriteTimeUtc = DateTime.ParseExact( headers[HttpResponseHeader.LastModified],
                                                                    ServerFormats.Rfc1123DateTimeFormats,
                                                                    CultureInfo.InvariantCulture,
                                                                    DateTimeStyles.AdjustToUniversal |
                                                                    DateTimeStyles.AssumeUniversal );

            // The ETag value is taken as the file's SHA-256 hash string.
            string sha256Hash = headers[HttpResponseHeader.ETag];

            string cryptoKeyID = headers["X-Key-ID"];
            
            // A missing Content-Length gives 0, while a non-numeric one makes long.Parse throw.
            long length = ( headers[HttpResponseHeader.ContentLength] != null ) ?
                                   long.Parse( headers[HttpResponseHeader.ContentLength] ) : 0;
            return new ServerFileInfo( serverPath, false, lastWriteTimeUtc, length, FileHash.CreateFromString(sha256Hash), 0, cryptoKeyID, null );
        }
    }
}
