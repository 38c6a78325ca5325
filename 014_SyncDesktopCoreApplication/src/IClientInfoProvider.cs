/*
 * The read-only counterpart of IClientInfoManager: it returns a Client but offers no way to set
 * one.
 */
using Sync.Common.Entities;

namespace Sync.Desktop.Core.Application
{
    public interface IClientInfoProvider
    {
        Client GetClientInfo();
    }
}
