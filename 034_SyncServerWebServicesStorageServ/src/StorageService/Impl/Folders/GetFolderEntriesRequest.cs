/*
 * Lists the entries of a folder with a GET, turning option flags and an optional folder filter
 * into query parameters. The JSON response is read as a collection of entry DTOs. Each DTO is
 * converted to ServerFileSystemEntryInfo and grouped into arrays of batchSize, so the caller
 * receives the listing in chunks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Common.Contracts;
using Sync.Server.WebServices.Common.Dto;
using Sync.Server.WebServices.Common.Dto.Converters;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Folders
{
    public class GetFolderEntriesRequest: ItemRequest<IEnumerable<ServerFileSystemEntryInfo[]>>
    {
        private readonly IEnumerable<string> folderFilter;
        private readonly int batchSize;

        public GetFolderEntriesRequest( Uri baseUri, ServerPath itemServerPath, GetFolderEntriesOptions options,
                                        IEnumerable<string> folderFilter, int batchSize )
            : base( baseUri, itemServerPath )
        {
            // batchSize must be positive because it sets the size of each array that
            // ProcessResponse produces.
            Guard.Requires( batchSize > 0, "batchSize", "Batch size must be greater zero" );

            // Copied to an array so later changes to the caller's sequence do not alter the query;
            // null stays null.
            this.folderFilter = ( folderFilter == null ) ? null : folderFilter.ToArray();
            Options = options;
            this.batchSize = batchSize;
        }

        public GetFolderEntriesOptions Options { get; private set; }

        protected override string ItemTypeUriPart
        {
            get { return "folder"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        protected override List<NameValue> GetQueryStringParameters()
        {
            List<NameValue> result = base.GetQueryStringParameters();
            // Each set flag adds one parameter: the recursive, deleted and permissions flags send
            // 1, while the share and tag flags send true.
            if( Options.HasFlag( GetFolderEntriesOptions.Recursive ) )
                result.Add( new NameValue( "recursive", "1" ) );

            if( Options.HasFlag( GetFolderEntriesOptions.IncludeDeleted ) )
                result.Add( new NameValue( "include_deleted", "1" ) );

            if( Options.HasFlag( GetFolderEntriesOptions.IncludePermissions ) )
                result.Add( new NameValue( "include_permissions", "1" ) );

            if( Options.HasFlag( GetFolderEntriesOptions.IncludeShares ) )
                result.Add( new NameValue( "include_shares", "true" ) );

            if( Options.HasFlag( GetFolderEntriesOptions.IncludeTags ) )
                result.Add( new NameValue( "include_tags", "true" ) );

            // A null or empty filter adds nothing; otherwise the names are joined with commas, so
            // ["a", "b"] gives folder_filter=a,b.
            if( ( folderFilter != null ) && folderFilter.Any() )
                result.Add( new NameValue( "folder_filter", String.Join( ",", folderFilter ) ) );

            return result;
        }

        protected override IEnumerable<ServerFileSystemEntryInfo[]> ProcessResponse(
                                    HttpWebResponseWrapper httpResponse, Stream responseStream )
        {
            // The Select steps are deferred, so entries are converted only as the returned
            // sequence is enumerated.
            return JsonSerializationHelper
                    .ReadObjectsCollectionFromJson<ServerFileSystemEntryDto>(
                        new JsonTextReader( new StreamReader( responseStream ) ) )
                    .Select( x => x.ToServerFileSystemEntryInfo() )
                    .SplitToBatches( batchSize )
                    .Select( x => x.ToArray() );
        }
    }
}
