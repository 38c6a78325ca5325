/*
 * Command with no settings of its own, registered in UpdaterCommand's table as
 * EnsureAllApplicationInstancesAreClosed.
 */
namespace Sync.Desktop.Updater.Common.Commands.SystemLevel {
    public class EnsureAllApplicationInstancesAreClosedCommand : UpdaterCommand {
    }
}
