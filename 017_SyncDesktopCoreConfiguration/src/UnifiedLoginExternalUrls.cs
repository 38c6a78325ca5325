using System;
using System.Collections.Generic;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// URLs to redirect to after successful unified login
    /// </summary>
    public sealed class UnifiedLoginExternalUrls
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnifiedLoginExternalUrls"/> class.
        /// </summary>
        public UnifiedLoginExternalUrls()
            : this(new List<Uri>())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnifiedLoginExternalUrls"/> class.
        /// </summary>
        /// <param name="urls">URLs to redirect to after successful unified login</param>
        public UnifiedLoginExternalUrls(IEnumerable<Uri> urls)
        {
            Guard.NotNull(urls, "urls");

            Urls = new List<Uri>(urls);
        }

        /// <summary>
        /// Gets the URLs to redirect
        /// </summary>
        public IEnumerable<Uri> Urls { get; private set; }
    }
}
