/*
 * Reads the current Client and replaces it through SetAsCurrent; IClientInfoProvider offers the
 * reading side alone.
 */
using Sync.Common.Entities;

namespace Sync.Desktop.Core.Application
{
    public interface IClientInfoManager
    {
        Client GetClientInfo();

        void SetAsCurrent(Client client);
    }
}
