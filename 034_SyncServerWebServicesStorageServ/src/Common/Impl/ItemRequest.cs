using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    /// <summary>
    /// A request about one item: its URI is the item type part followed by the encoded server path,
    /// e.g. "folder/{identity}/Documents".
    /// </summary>
    public abstract class ItemRequest<TResponse> : RequestWithToken<TResponse>
    {
        protected ItemRequest(Uri baseUri, ServerPath itemServerPath)
            : base(baseUri)
        {
            Guard.NotNull(itemServerPath, "itemServerPath");

            ItemServerPath = itemServerPath;
        }

        public ServerPath ItemServerPath { get; private set; }

        protected abstract string ItemTypeUriPart { get; }

        protected override Uri GetUri()
        {
            return GetUriFromRelative(ItemTypeUriPart + RequestHelpers.EncodeServerPath(ItemServerPath));
        }
    }
}
