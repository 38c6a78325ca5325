/*
 * Pairs the downloaded update file path, which must be non-empty, with the product update's
 * command-line arguments as setup process start parameters, using an empty string when those
 * arguments are null.
 */
using System;
using Sync.Common.Contracts;
using Sync.Desktop.Updater.Common;
using Sync.Desktop.Updater.Entities;

namespace Sync.Desktop.Updater.Application.Core.Impl
{
    public class WindowsSetupRunner: ISetupRunner
    {
        public ProcessStartParameters GetSetupProcessStartParameters(string downloadedUpdateFilePath, ProductUpdate productUpdate)
        {
            Guard.NotNullOrEmpty(downloadedUpdateFilePath, "downloadedUpdateFilePath");
            Guard.NotNull(productUpdate, "productUpdate");
            return new ProcessStartParameters(downloadedUpdateFilePath, productUpdate.CommandLineArgs ?? String.Empty);
        }
    }
}
