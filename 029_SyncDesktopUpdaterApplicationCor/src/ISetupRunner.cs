/*
 * Declares how a downloaded update file and its product update become setup process start
 * parameters.
 */
using Sync.Desktop.Updater.Common;
using Sync.Desktop.Updater.Entities;

namespace Sync.Desktop.Updater.Application.Core
{
    public interface ISetupRunner
    {
        ProcessStartParameters GetSetupProcessStartParameters(string downloadedUpdateFilePath, ProductUpdate productUpdate);
    }
}
