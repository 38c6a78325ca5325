/*
 * Turns the parts a subclass supplies into a multipart/form-data POST body for a request that
 * carries a token. The content type declares a boundary that belongs to this instance, and the
 * body writer uses the same boundary to frame each part's headers and content, then ends with the
 * closing boundary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    /// <summary>
    /// A POST whose body is multipart/form-data made of <see cref="Items"/>.
    /// </summary>
    public abstract class MultiPartFormRequest : RequestWithToken<EmptyResponse>
    {
        /// <summary>
        /// A new GUID in "N" form gives 32 hex digits after the dashes, so each request instance
        /// has its own boundary, and ContentType and the body always use the same value.
        /// </summary>
        private readonly string boundary = "----------" + Guid.NewGuid().ToString("N");

        protected MultiPartFormRequest(Uri baseUri)
            : base(baseUri)
        {
        }

        protected abstract IEnumerable<MultiPartFormRequestItem> Items { get; }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Post; }
        }

        protected override string ContentType
        {
            get { return RequestContentType.MultiPartForm + "; boundary=" + boundary; }
        }

        protected override void WriteRequestBody(Stream httpRequestStream)
        {
            foreach (MultiPartFormRequestItem item in Items)
            {
                // Each part is a delimiter line, then the item's headers, then one more CRLF that
                // leaves a blank line between the headers and the content.
                Write(httpRequestStream, "--" + boundary + "\r\n" + item.GetHeaders() + "\r\n");
                item.WriteContent(httpRequestStream);
                Write(httpRequestStream, "\r\n");
            }

            // The closing delimiter, marked by the trailing "--", ends the body; with no items,
            // this is the only line written.
            Write(httpRequestStream, "--" + boundary + "--\r\n");
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
