/*
 * Shared base for requests that move file content. It fixes the item type to file and holds an
 * optional byte range that subclasses may replace. It also offers helpers that copy a response
 * stream with an 8192-byte buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sync.Common.Entities.FileSystem;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Files
{
    /// <summary>
    /// Base class for requests that transfer file content, optionally a byte range of it.
    /// </summary>
    public abstract class FileTransferRequest<TResponse>: ItemRequest<TResponse>
    {
        // Private data
        const int DefaultBufferSize = 8192;

        protected FileTransferRequest( Uri baseUri, ServerPath itemServerPath,
                                       ByteRange range )
            : base( baseUri, itemServerPath )
        {
            Range = range;
        }

        /// <summary>
        /// Null means the whole file; the protected setter lets a subclass such as
        /// DownloadFileRequest narrow or reset the range while it processes a response.
        /// </summary>
        public ByteRange Range { get; protected set; }

        protected override string ItemTypeUriPart
        {
            get { return "file"; }
        }

        // Protected methods
        protected static void CopyStream( Stream inputStream, Stream outputStream )
        {
            inputStream.CopyTo( outputStream, DefaultBufferSize );
        }

        /// <summary>
        /// Copies at most bytesToCopy bytes and stops early if the input ends. Each read asks for
        /// at most min(8192, remaining) bytes, so the int cast cannot overflow; for example, 20000
        /// bytes are read as 8192, 8192 and 3616. Zero or negative counts copy nothing.
        /// </summary>
        protected static void CopyStreamPart( Stream inputStream, Stream outputStream, long bytesToCopy )
        {
            if( bytesToCopy <= 0 )
                return;

            byte[] buffer = new byte[DefaultBufferSize];
            int bytesRead;
            long count = 0;
            while( ( bytesRead = inputStream.Read( buffer, 0, (int)Math.Min( DefaultBufferSize, bytesToCopy - count ) ) ) > 0 )
            {
                outputStream.Write( buffer, 0, bytesRead );
                count += bytesRead;
                if ( count == bytesToCopy )
                    break;
            }
        }
    }
}
