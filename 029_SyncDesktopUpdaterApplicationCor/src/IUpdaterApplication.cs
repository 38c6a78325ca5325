/*
 * Declares a single entry point through which one updater command is executed.
 */
using Sync.Desktop.Updater.Common.Commands;

namespace Sync.Desktop.Updater.Application.Core
{
    public interface IUpdaterApplication
    {
        void ExecuteCommand(UpdaterCommand command);
    }
}
