/*
 * Builds the command line that runs the system package installer on a downloaded package,
 * targeting the root volume, after checking that both arguments are present.
 */
using Sync.Desktop.Updater.Common;
using Sync.Desktop.Updater.Entities;
using Sync.Common.Contracts;

namespace Sync.Desktop.Updater.Application.Core.Impl
{
  public class MacSetupRunner : ISetupRunner
  {
    public ProcessStartParameters GetSetupProcessStartParameters (string downloadedUpdateFilePath, ProductUpdate productUpdate)
    {
      Guard.NotNullOrEmpty (downloadedUpdateFilePath, "downloadedUpdateFilePath");
      Guard.NotNull (productUpdate, "productUpdate");

      // The package path is wrapped in quotes so that a path containing spaces stays a single
      // argument.
      return new ProcessStartParameters("/usr/sbin/installer", string.Format("-pkg \"{0}\" -target /", downloadedUpdateFilePath));
    }
  }
}
