/*
 * A form part that carries file data: its header names both the field and the file, labels the
 * content as raw octets, and the given stream is copied into the request body.
 */
using System.IO;
using Sync.Common.Contracts;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public class MultiPartFormRequestFileItem : MultiPartFormRequestItem
    {
        private readonly Stream content;

        public MultiPartFormRequestFileItem(string name, string fileName, Stream content)
            : base(name)
        {
            Guard.NotNullOrEmpty(fileName, "fileName");
            Guard.NotNull(content, "content");

            FileName = fileName;
            this.content = content;
        }

        public string FileName { get; private set; }

        public override string GetHeaders()
        {
            return string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n", Name, FileName);
        }

        public override void WriteContent(Stream stream)
        {
            // Copies from the stream's current position to its end; the stream is neither rewound
            // nor disposed here, so the caller owns it.
            content.CopyTo(stream);
        }
    }
}
