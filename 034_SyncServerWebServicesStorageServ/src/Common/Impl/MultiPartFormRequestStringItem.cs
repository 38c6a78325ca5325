/*
 * A form part that carries a plain text field: a header that names the field, then the value as
 * UTF-8 bytes.
 */
using System.IO;
using System.Text;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public class MultiPartFormRequestStringItem : MultiPartFormRequestItem
    {
        public MultiPartFormRequestStringItem(string name, string value)
            : base(name)
        {
            // A null value becomes an empty string, so the part is still sent with empty content
            // and GetBytes never receives null.
            Value = value ?? string.Empty;
        }

        public string Value { get; private set; }

        public override string GetHeaders()
        {
            return string.Format("Content-Disposition: form-data; name=\"{0}\"\r\n", Name);
        }

        public override void WriteContent(Stream stream)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(Value);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
