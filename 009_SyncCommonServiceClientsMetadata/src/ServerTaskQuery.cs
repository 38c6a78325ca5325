/*
 * Builds an immutable query that filters server tasks by type, status and client ID. Callers get a
 * builder from GetBuilder, add types and statuses, optionally set a client ID, and then call
 * Build. The query's constructor is private, so the builder is the only way to create one.
 */
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Entities.ServerTasks;

namespace Sync.Common.ServiceClients.Metadata
{
    public class ServerTaskQuery
    {
        private class Builder : IServerTaskQueryBuilder
        {
            /// <summary>
            /// These are sets, so adding the same type or status twice keeps a single entry.
            /// </summary>
            private readonly ISet<ServerTaskType> types = new HashSet<ServerTaskType>();
            private readonly ISet<ServerTaskStatus> statuses = new HashSet<ServerTaskStatus>();
            private string clientID;

            public IServerTaskQueryBuilder AddType(ServerTaskType type)
            {
                this.types.Add(type);
                return this;
            }

            public IServerTaskQueryBuilder AddStatus(ServerTaskStatus status)
            {
                this.statuses.Add(status);
                return this;
            }

            /// <summary>
            /// Each call replaces the earlier value, so the last client ID set wins.
            /// </summary>
            public IServerTaskQueryBuilder SetClientID(string clientID)
            {
                this.clientID = clientID;
                return this;
            }

            public ServerTaskQuery Build()
            {
                return new ServerTaskQuery(this.types, this.statuses, this.clientID);
            }
        }

        private ServerTaskQuery(IEnumerable<ServerTaskType> types, IEnumerable<ServerTaskStatus> statuses, string clientID)
        {
            // ToList copies the builder's sets, so types or statuses added after Build do not
            // change a query that is already built.
            this.Types = types.ToList();
            this.Statuses = statuses.ToList();
            this.ClientID = clientID;
        }

        public IEnumerable<ServerTaskType> Types { get; private set; }

        public IEnumerable<ServerTaskStatus> Statuses { get; private set; }

        public string ClientID { get; private set; }

        public static IServerTaskQueryBuilder GetBuilder()
        {
            return new Builder();
        }
    }
}
