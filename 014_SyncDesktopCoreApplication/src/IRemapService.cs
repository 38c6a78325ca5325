/*
 * Remaps to a destination path, either in a plain form or in a form with progress and problem
 * callbacks. It validates candidate sync location paths and raises events that request an
 * application stop or restart.
 */
using System;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.MappingsValidation;

namespace Sync.Desktop.Core.Application
{
    public interface IRemapService
    {
        event EventHandler ApplicationStopRequested;

        event EventHandler ApplicationRestartRequested;

        void Remap(string destinationPath);

        void Remap(string destinationPath, Action<int, int, long, long, RemapState> progressAction, Action<MappedFolderLocalValidationResult> problemAction);

        MappedFolderLocalValidationResult ValidatePath(string syncLocationPath);
    }
}
