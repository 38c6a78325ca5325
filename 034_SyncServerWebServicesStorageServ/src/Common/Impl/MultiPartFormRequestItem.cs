using System.IO;
using Sync.Common.Contracts;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    /// <summary>
    /// One part of a multipart/form-data body.
    /// </summary>
    public abstract class MultiPartFormRequestItem
    {
        protected MultiPartFormRequestItem(string name)
        {
            Guard.NotNullOrEmpty(name, "name");

            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The part's headers, each line ended by CRLF.
        /// </summary>
        public abstract string GetHeaders();

        public abstract void WriteContent(Stream stream);
    }
}
