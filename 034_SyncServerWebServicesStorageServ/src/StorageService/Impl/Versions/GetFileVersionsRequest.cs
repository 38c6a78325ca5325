/*
 * Lists the stored versions of one file. A GET under the "versions" item type returns a JSON
 * array, which is converted in order into ServerFileVersionInfo objects.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Versions
{
    using System;
    using System.IO;

    using Sync.Common.Entities.FileSystem;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;
    using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto;

    public class GetFileVersionsRequest : ItemRequest<ServerFileVersionInfo[]>
    {
        public GetFileVersionsRequest(Uri baseUri, ServerPath itemServerPath)
            : base(baseUri, itemServerPath)
        {
        }

        protected override string ItemTypeUriPart
        {
            get { return "versions"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        protected override ServerFileVersionInfo[] ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            ServerFileVersionDto[] dtoResults = JsonSerializationHelper.DeserializeFromStream<ServerFileVersionDto[]>(responseStream);

            // There is one result per DTO, in the same order, so an empty reply array yields an
            // empty result.
            var results = new ServerFileVersionInfo[ dtoResults.Length ];
            for (int i = 0; i < dtoResults.Length; i++)
            {
                ServerFileVersionDto dtoFileVersion = dtoResults[ i ];
                // The hash arrives as text and is parsed with FileHash.CreateFromString. The date,
                // author, size and version fields are passed by position, so their order must
                // match the constructor.
                results[ i ] = new ServerFileVersionInfo(
                    FileHash.CreateFromString(dtoFileVersion.Hash), dtoFileVersion.LastModifiedDate, dtoFileVersion.AuthorIdentity,
                    dtoFileVersion.AuthorDisplayName, dtoFileVersion.Size, dtoFileVersion.VersionNumber, dtoFileVersion.UploadDate);
            }

            return results;
        }
    }
}
