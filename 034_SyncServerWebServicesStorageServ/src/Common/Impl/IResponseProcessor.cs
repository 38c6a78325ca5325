/*
 * Turns a reply and its body stream into a ServerResponse, and handles WebException failures
 * through ParseError.
 */
using System.Net;
using System.IO;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public interface IResponseProcessor<T>
    {
        ServerResponse<T> ProcessResponse(HttpWebResponseWrapper response, Stream stream);

        void ParseError(WebException ex, HttpWebResponseWrapper responseWrapper);
    }
}
