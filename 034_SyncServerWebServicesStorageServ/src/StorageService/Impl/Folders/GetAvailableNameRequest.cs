/*
 * Asks the server for an available name near a starting path. It sends a GET to the available_name
 * endpoint relative to the base URI, with the path and entry type in the query string, and reads
 * the name from a JSON body. The class derives from RequestWithToken rather than ItemRequest and
 * builds its own URI in GetUri.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Server.WebServices.Common.Dto.Converters;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Folders
{
    public class GetAvailableNameRequest: RequestWithToken<string>
    {
        private readonly ServerFileSystemEntryType entryType;
        private readonly ServerPath initialPath;

        public GetAvailableNameRequest( Uri baseUri, ServerPath initialPath, ServerFileSystemEntryType entryType )
            : base( baseUri )
        {
            // initialPath must be non-null because GetQueryStringParameters calls ToString on it.
            Guard.NotNull( initialPath, "initialPath" );

            this.initialPath = initialPath;
            this.entryType = entryType;
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        protected override List<NameValue> GetQueryStringParameters()
        {
            List<NameValue> result = base.GetQueryStringParameters();
            result.Add( new NameValue( "initial_path", initialPath.ToString() ) );
            // The entry type is converted to its DTO form and lowercased before it is sent.
            result.Add( new NameValue( "type", entryType.ToDto().ToLowerString() ) );

            return result;
        }

        protected override Uri GetUri()
        {
            return GetUriFromRelative( "available_name" );
        }

        protected override string ProcessResponse( HttpWebResponseWrapper httpResponse, Stream responseStream )
        {
            // Only the Name property of the deserialized DTO is returned.
            GetAvailableNameResponseDto dto =
                JsonSerializationHelper.DeserializeFromStream<GetAvailableNameResponseDto>( responseStream );
            return dto.Name;
        }
    }
}
