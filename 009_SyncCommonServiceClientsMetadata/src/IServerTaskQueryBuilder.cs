/*
 * Declares a fluent builder whose type, status and client-ID methods each return the builder
 * itself, so calls chain until Build produces a ServerTaskQuery.
 */
using Sync.Common.Entities.ServerTasks;
using Sync.Common.ServiceClients.Common.Dtos.ServerTasks;

namespace Sync.Common.ServiceClients.Metadata
{
    public interface IServerTaskQueryBuilder
    {
        IServerTaskQueryBuilder AddType(ServerTaskType type);
        IServerTaskQueryBuilder AddStatus(ServerTaskStatus status);
        IServerTaskQueryBuilder SetClientID(string clientID);
        ServerTaskQuery Build();
    }
}
