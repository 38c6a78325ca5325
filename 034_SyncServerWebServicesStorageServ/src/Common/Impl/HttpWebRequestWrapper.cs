using System;
using System.IO;
using System.Net;
using Sync.Common.Utils.Net;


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
