/*
 * Declares the asynchronous download of the installer described by a ProductUpdate.
 */
using Sync.Desktop.Updater.Entities;
using System.IO;
using System.Threading.Tasks;

namespace Sync.Common.ServiceClients.Update
{
    public interface IInstallersStorageClient
    {
        Task<Stream> GetInstallerByProductUpdate(ProductUpdate productUpdate);
    }
}
