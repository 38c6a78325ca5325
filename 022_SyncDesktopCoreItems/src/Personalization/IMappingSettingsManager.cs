/*
 * Editable mapping settings over the read-only provider: add or update, remove by local path,
 * SaveChanges, and a SaveCompleted event.
 */
namespace Sync.Desktop.Core.Items.Personalization
{
    using System;
    using Sync.Common.Entities.FileSystem;

    public interface IMappingSettingsManager : IMappingSettingsProvider
    {
        event EventHandler<MappingSettingSaveCompletedEventArgs> SaveCompleted;

        void AddOrUpdate(MappingSetting mappingSetting);

        bool Remove(LocalPath localPath);

        void SaveChanges();
    }
}
