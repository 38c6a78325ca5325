using Sync.Common.Contracts;
using Sync.Common.Entities.Events.ClientCommands;
using Sync.Common.Entities.Events.FileSpace;
using Sync.Common.Entities.Events.OrganizationEvents;
using Sync.Common.Entities.Events.PolicyEvents;

namespace Sync.Server.WebServices.StorageService.Client.StorageService
{
    /// <summary>
    /// Represents a container of events reported from the server for a certain client agent.
    /// </summary>
    public class ServerEventsResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServerEventsResponse"/> class.
        /// </summary>
        public ServerEventsResponse(FileSpaceEvents[] fileSpaceEvents, ClientCommand[] clientCommands
            , OrganizationEvent[] organizationEvents, PolicyEvent[] policyEvents)
        {
            Guard.NotNull(fileSpaceEvents, "fileSpaceEvents");
            Guard.NotNull(clientCommands, "clientCommands");
            Guard.NotNull(organizationEvents, "organizationEvents");
            Guard.NotNull(policyEvents, "policyEvents");

            this.FileSpaceEvents = fileSpaceEvents;
            this.ClientCommands = clientCommands;
            this.OrganizationEvents = organizationEvents;
            this.PolicyEvents = policyEvents;
        }

        /// <summary>
        /// Gets the file space events.
        /// </summary>
        public FileSpaceEvents[] FileSpaceEvents { get; private set; }

        /// <summary>
        /// Gets the client commands.
        /// </summary>
        public ClientCommand[] ClientCommands { get; private set; }

        /// <summary>
        /// Gets the organization events.
        /// </summary>
        public OrganizationEvent[] OrganizationEvents { get; private set; }

        /// <summary>
        /// Gets the policy events.
        /// </summary>
        public PolicyEvent[] PolicyEvents { get; private set; }
    }
}
