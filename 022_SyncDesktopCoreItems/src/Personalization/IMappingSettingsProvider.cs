/*
 * Reads mapping settings, all at once or by local path through a TryGet lookup.
 */
namespace Sync.Desktop.Core.Items.Personalization
{
    using System.Collections.Generic;
    using Sync.Common.Entities.FileSystem;
    using Common.Repository;

    public interface IMappingSettingsProvider
    {
        IEnumerable<MappingSetting> GetAll();

        bool TryGet(LocalPath localPath, out MappingSetting mappingSetting);
    }
}
