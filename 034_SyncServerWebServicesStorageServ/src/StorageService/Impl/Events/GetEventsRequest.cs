/*
 * Posts the client's known revisions to "get_events2/" and sorts what the server sends back. These
 * are one entry per file space (path, revision and an optional folder filter), plus single
 * organization and policy revisions. Each file space in the reply becomes either an error entry or
 * a list of its events. Events that turn out to be client commands are pulled out into one shared
 * list across all spaces. Organization and policy events are converted separately, and all four
 * groups go into one ServerEventsResponse.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Events
{
    using System;
    using System.IO;
    using System.Linq;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.Events.ClientCommands;
    using Sync.Common.Entities.Events.FileSpace;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Utils;
    using Sync.Server.WebServices.Common.Dto.Converters;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;
    using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto;

    /// <summary>
    /// The request to get events for all file spaces changed from a client's last events request.
    /// </summary>
    public class GetEventsRequest : RequestWithToken<ServerEventsResponse>
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the GetEventsRequest class.
        /// </summary>
        /// <param name="baseUri">
        /// The base Uri.
        /// </param>
        /// <param name="fileSpaceRevisions">
        /// The top File Space Revisions.
        /// </param>
        /// <param name="organizationRevision">
        /// The organization revision.
        /// </param>
        /// <param name="policyRevision">
        /// The policy revision.
        /// </param>
        public GetEventsRequest(Uri baseUri, FileSpaceRevision[] fileSpaceRevisions, long organizationRevision, long policyRevision)
            : base(baseUri)
        {
            // A null array is rejected, but an empty one is allowed and sends an empty FileSpaces
            // list.
            Guard.NotNull(fileSpaceRevisions, "fileSpaceRevisions");
            FileSpaceRevisions = fileSpaceRevisions;
            OrganizationRevision = organizationRevision;
            PolicyRevision = policyRevision;
        }

        /// <summary>
        /// Gets the File Space Revisions in request.
        /// </summary>
        public FileSpaceRevision[] FileSpaceRevisions { get; private set; }

        /// <summary>
        /// Gets the organization revision.
        /// </summary>
        public long OrganizationRevision { get; private set; }

        /// <summary>
        /// Gets the policy revision.
        /// </summary>
        public long PolicyRevision { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the HTTP Webrequest content type.
        /// </summary>
        protected override string ContentType
        {
            get { return "application/json; charset=utf-8"; }
        }

        /// <summary>
        /// Gets the http request method for this request.
        /// </summary>
        protected override RequestMethod Method
        {
            get
            {
                return RequestMethod.Post;
            }
        }

        protected override Uri GetUri()
        {
            return GetUriFromRelative("get_events2/");                        
        }

        protected override void WriteRequestBody(Stream stream)
        {
            // A null folder filter stays null in the DTO; otherwise it is copied into an array.
            var fileSpacesRevisions = (from fileSpaceRevision in FileSpaceRevisions 
                                       select new GetFileSpaceEventsRequestDto { Path = fileSpaceRevision.Path.ToString(), Revision = fileSpaceRevision.Revision, FolderFilter = fileSpaceRevision.FolderFilter != null ? fileSpaceRevision.FolderFilter.ToArray() : null }).ToArray();

            // The organization and policy revisions are each wrapped in a RevisionDto, so they are
            // sent as nested objects.
            var getEventRequest = new GetEventsRequestDto
                {
                    FileSpaces = fileSpacesRevisions,
                    Organization = new RevisionDto { Revision = OrganizationRevision },
                    Policies = new RevisionDto { Revision = PolicyRevision }
                };

            JsonSerializationHelper.SerializeToStream(stream, getEventRequest);
        }

        /// <summary>
        /// Reads the response.
        /// </summary>
        protected override ServerEventsResponse ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            var response = JsonSerializationHelper.DeserializeFromStream<GetEventsResponseDto>(responseStream);

            var fileSpaceEvents = new System.Collections.Generic.List<FileSpaceEvents>();
            var clientCommands = new System.Collections.Generic.List<ClientCommand>();
            foreach (var fileSpaceElement in response.FileSpaces)
            {
                // A file space with an error code yields an error entry built from its path and
                // code; any events it carries are skipped.
                if (fileSpaceElement.ErrorCode != null)
                {
                    fileSpaceEvents.Add(new FileSpaceEvents(new ServerPath(fileSpaceElement.Path), fileSpaceElement.ErrorCode.Value));
                    continue;
                }

                // A file space with neither an error code nor events produces no entry at all, so
                // the output can have fewer spaces than the reply.
                if (fileSpaceElement.Events != null)
                {
                    var serverEvents = new System.Collections.Generic.List<ServerFileSpaceEvent>(fileSpaceElement.Events.Length);
                    foreach (var eventDto in fileSpaceElement.Events)
                    {
                        // Each event DTO is converted with ToServerEvent(false). File-space events
                        // stay with their own space, client commands from every space go into one
                        // list, and any other result type throws.
                        Switch.OnType((object)eventDto.ToServerEvent(false))
                            .Case<ServerFileSpaceEvent>(serverEvents.Add)
                            .Case<ClientCommand>(clientCommands.Add)
                            .OtherwiseThrow("Unknown event type");
                    }

                    // The entry records the revision the server returned for this space along with
                    // its collected events.
                    fileSpaceEvents.Add(new FileSpaceEvents(
                        new ServerPath(fileSpaceElement.Path),
                        fileSpaceElement.Revision,
                        serverEvents.ToArray()));
                }
            }

            // The organization and policy sections and their Events arrays are read without null
            // checks, so the reply must contain both.
            return new ServerEventsResponse(
                fileSpaceEvents.ToArray(),
                clientCommands.ToArray(),
                response.Organization.Events.Select((dto) => dto.ToOrganizationEvent()).ToArray(),
                response.Policies.Events.Select((dto) => dto.ToPolicyEvent()).ToArray());
        }
        #endregion
    }
}
