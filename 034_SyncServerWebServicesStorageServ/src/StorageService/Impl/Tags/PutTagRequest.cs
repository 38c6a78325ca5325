namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Tags
{
    using System;

    using Sync.Common.Entities.FileSystem;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;

    /// <summary>
    /// Adds a tag to an item on the server.
    /// </summary>
    public class PutTagRequest : TagRequest<EmptyResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PutTagRequest"/> class.
        /// </summary>
        /// <param name="baseUri">
        /// Base URI.
        /// </param>
        /// <param name="organizationId">
        /// The organization id.
        /// </param>
        /// <param name="path"> The path. </param>
        /// <param name="tag"> The tag. </param>
        public PutTagRequest(Uri baseUri, long organizationId, ServerPath path, string tag)
            : base(baseUri, organizationId, path, tag)
        {
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }
    }
}
