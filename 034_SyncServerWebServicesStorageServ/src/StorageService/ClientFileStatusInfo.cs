/*
 * Pairs a server path with a client file status; the path must not be null, and the status is
 * stored unchecked.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Server.WebServices.StorageService.Client.StorageService
{
    public class ClientFileStatusInfo
    {
        public ClientFileStatusInfo(ServerPath path, ClientFileStatus status)
        {
            Guard.NotNull(path, "path");
            Path = path;
            Status = status;
        }

        public ServerPath Path { get; private set; }
        public ClientFileStatus Status { get; private set; }
    }
}
