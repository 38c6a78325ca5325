/*
 * Lets a request report whether it has a body and write it to the stream.
 */
using System.IO;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public interface IRequestBodyWriter
    {
        bool CanWriteBody { get; }

        void WriteRequestBody(Stream requestStream);
    }
}
