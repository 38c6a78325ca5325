namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Tags
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Web;

    using Sync.Common.Entities.FileSystem;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;

    /// <summary>
    /// The tag request.
    /// </summary>
    /// <typeparam name="TResponse"> Expected response type. </typeparam>
    public abstract class TagRequest<TResponse> : RequestWithToken<TResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TagRequest{TResponse}"/> class. 
        /// </summary>
        /// <param name="baseUri"> Base URI. </param>
        /// <param name="organizationId"> ID of organization. </param>
        /// <param name="path"> Specifies the path to the tagged item. </param>
        /// <param name="tag"> The tag. </param>
        protected TagRequest(Uri baseUri, long organizationId, ServerPath path, string tag)
            : base(baseUri)
        {
            OrganizationId = organizationId;
            Path = path;
            Tag = tag;
        }

        /// <summary>
        /// Gets the organization id.
        /// </summary>
        /// <value>
        /// The organization id.
        /// </value>
        public long OrganizationId { get; private set; }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public ServerPath Path { get; private set; }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <value>
        /// The tag.
        /// </value>
        public string Tag { get; private set; }

        protected override Uri GetUri()
        {
            string path = "/" + string.Join("/", Path.Skip(2));
            string tagPath = Convert.ToBase64String(Encoding.UTF8.GetBytes(path));
            return
                GetUriFromRelative(
                    $"/organizations/{OrganizationId}/users/{Path.Identity}/files/{HttpUtility.UrlEncode(tagPath)}/tags/{HttpUtility.UrlEncode(Tag)}");
        }
    }
}
