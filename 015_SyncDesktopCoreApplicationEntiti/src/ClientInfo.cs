/*
 * Immutable description of a client: its Guid, client type and version string, all fixed at
 * construction.
 */
using System;

namespace Sync.Desktop.Core.Application.Entities
{
    public sealed class ClientInfo
    {
        private readonly string version;

        /// <summary>
        /// Values are stored as given, with no null or format checks.
        /// </summary>
        public ClientInfo(Guid id, string clientType, string version)
        {
            Id = id;
            ClientType = clientType;
            this.version = version;
        }

        public Guid Id { get; }

        public string ClientType { get; }

        public string Version
        {
            get
            {
                return version;
            }
        }
    }
}
