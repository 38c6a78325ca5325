/*
 * Adapts HttpWebResponse to IHttpWebResponse by forwarding every member to the wrapped response.
 * It keeps no state of its own beyond that reference.
 */
using System;
using System.IO;
using System.Net;
using Sync.Common.Contracts;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public class HttpWebResponseWrapper : IHttpWebResponse
    {
        private readonly HttpWebResponse response;

        public HttpWebResponseWrapper(HttpWebResponse response)
        {
            // Rejected here so that no forwarding member has to check for null.
            Guard.NotNull(response, "response");

            this.response = response;
        }

        public string ContentType
        {
            get { return response.ContentType; }
        }

        public WebHeaderCollection Headers
        {
            get { return response.Headers; }
        }

        public HttpStatusCode StatusCode
        {
            get { return response.StatusCode; }
        }

        public Version ProtocolVersion
        {
            get { return response.ProtocolVersion; }
        }

        public string StatusDescription
        {
            get { return response.StatusDescription; }
        }

        public void Close()
        {
            // Closes the underlying response, which also releases its connection and its response
            // stream.
            response.Close();
        }

        public Stream GetResponseStream()
        {
            return response.GetResponseStream();
        }
    }
}
