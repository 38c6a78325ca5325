/*
 * Holds the current Client set through SetAsCurrent and hands it back; GetClientInfo throws
 * InvalidOperationException if no client has been set yet.
 */
namespace Sync.Desktop.Core.Application.Impl
{
    using System;

    using Sync.Common.Entities;

    public sealed class ClientInfoManager : IClientInfoManager, IClientInfoProvider
    {
        private Client clientInfo;

        public Client GetClientInfo()
        {
            if (this.clientInfo == null)
            {
                throw new InvalidOperationException("Client is not set yet.");
            }

            return this.clientInfo;
        }

        /// <summary>
        /// Passing null puts the manager back in the unset state, so the next GetClientInfo throws.
        /// </summary>
        public void SetAsCurrent(Client client)
        {
            this.clientInfo = client;
        }
    }
}
