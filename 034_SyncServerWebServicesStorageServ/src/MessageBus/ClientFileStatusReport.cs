using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Users;

namespace Sync.Server.WebServices.StorageService.Client.MessageBus
{
    /// <summary>
    /// A client's report, relayed by the message bus, of what its user does with a file.
    /// </summary>
    public class ClientFileStatusReport
    {
        public ClientFileStatusReport(User user, Guid clientID, string path, ClientFileStatus status, DateTime? firstEditDate)
        {
            User = user;
            ClientID = clientID;
            Path = path;
            Status = status;
            FirstEditDate = firstEditDate;
        }

        public User User { get; private set; }

        public Guid ClientID { get; private set; }

        public string Path { get; private set; }

        public ClientFileStatus Status { get; private set; }

        public DateTime? FirstEditDate { get; private set; }
    }
}
