/*
 * Interfaces over an HTTP request and response, and a wrapper that passes each property and call
 * straight to one HttpWebRequest created from the URI. Code written against IHttpWebRequest can be
 * given another implementation. The wrapper also exposes ServicePoint, AddRange and Abort, which
 * the interface does not declare, so callers that need them must hold the concrete type.
 * GetResponse returns the reply wrapped in HttpWebResponseWrapper.
 */
using System;
using System.IO;
using System.Net;


namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public interface IHttpWebRequest
    {
        WebHeaderCollection Headers { get; }
        bool KeepAlive { get; set; }
        bool AllowWriteStreamBuffering { get; set; }
        string UserAgent { get; set; }
        string ContentType { get; set; }
        int Timeout { get; set; }
        string Method { get; set; }
        DecompressionMethods AutomaticDecompression { get; set; }
        long ContentLength { get; set; }
        Uri RequestUri { get; }

        /// <summary>
        /// Returns the concrete wrapper type rather than IHttpWebResponse.
        /// </summary>
        HttpWebResponseWrapper GetResponse();
        Stream GetRequestStream();
    }

    public interface IHttpWebResponse
    {
        string ContentType { get; }
        WebHeaderCollection Headers { get; }
        HttpStatusCode StatusCode { get; }
        Version ProtocolVersion { get; }
        string StatusDescription { get; }

        void Close();
        Stream GetResponseStream();
    }
}

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public class HttpWebRequestWrapper : IHttpWebRequest
    {
        private readonly HttpWebRequest request;

        public HttpWebRequestWrapper(Uri uri)
        {
            // WebRequest.Create picks the class from the URI scheme, so the cast throws
            // InvalidCastException for schemes such as file that don't yield an HttpWebRequest.
            request = (HttpWebRequest)WebRequest.Create(uri);
        }

        public WebHeaderCollection Headers
        {
            get { return request.Headers; }
        }

        public bool KeepAlive
        {
            get { return request.KeepAlive; }
            set { request.KeepAlive = value; }
        }

        public bool AllowWriteStreamBuffering
        {
            get { return request.AllowWriteStreamBuffering; }
            set { request.AllowWriteStreamBuffering = value; }
        }

        public string UserAgent
        {
            get { return request.UserAgent; }
            set { request.UserAgent = value; }
        }

        public string ContentType
        {
            get { return request.ContentType; }
            set { request.ContentType = value; }
        }

        /// <summary>
        /// Milliseconds, as HttpWebRequest defines it.
        /// </summary>
        public int Timeout
        {
            get { return request.Timeout; }
            set { request.Timeout = value; }
        }

        public string Method
        {
            get { return request.Method; }
            set { request.Method = value; }
        }

        public DecompressionMethods AutomaticDecompression
        {
            get { return request.AutomaticDecompression; }
            set { request.AutomaticDecompression = value; }
        }

        public long ContentLength
        {
            get { return request.ContentLength; }
            set { request.ContentLength = value; }
        }

        public Uri RequestUri
        {
            get { return request.RequestUri; }
        }

        public ServicePoint ServicePoint
        {
            get { return request.ServicePoint; }
        }

        /// <summary>
        /// Adds a byte Range header covering from through to, inclusive at both ends.
        /// </summary>
        public void AddRange(long from, long to)
        {
            request.AddRange(from, to);
        }

        public HttpWebResponseWrapper GetResponse()
        {
            // HttpWebRequest.GetResponse throws WebException on 4xx and 5xx statuses, so such
            // replies reach callers through the exception and not through this return.
            return new HttpWebResponseWrapper((HttpWebResponse)request.GetResponse());
        }

        public Stream GetRequestStream()
        {
            return request.GetRequestStream();
        }

        public void Abort()
        {
            // Cancels the request; a call blocked in GetResponse or on the request stream then
            // fails with WebException.
            request.Abort();
        }
    }
}
