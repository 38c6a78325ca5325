/*
 * Extends the sync engine service with desktop concerns: first-run and history flags, file
 * transfer history capped by maxItemCount, sync folder path and client category setup, and
 * dropping local configuration. SetClientCategory also records whether the category was set
 * explicitly.
 */
using System.Collections.Generic;
using Sync.Common.Entities;

namespace Sync.Desktop.Core.Application
{
    public interface IDesktopApplicationService : ISyncEngineApplicationService
    {
        ApplicationSettings ApplicationSettings { get; }

        bool IsFirstRun { get; }

        bool HasFileTransferHistory { get; }

        IEnumerable<FileTransferHistoryItemDetails> GetFileTransferHistoryItemDetails(int maxItemCount);

        void SkipSetupSteps();

        void DropLocalConfiguration();

        void SetSyncFolderPath(string path);

        void SetClientCategory(ClientCategory userEnteredCategory, bool wasSetExplicitly);

        void OnSelectiveSyncSettingsReceived();
    }
}
