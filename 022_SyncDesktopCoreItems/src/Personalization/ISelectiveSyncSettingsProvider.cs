/*
 * Reads selective sync settings, listing all or looking one up by server item key through
 * Contains, Get or TryGet.
 */
namespace Sync.Desktop.Core.Items.Personalization
{
    using System.Collections.Generic;
    public interface ISelectiveSyncSettingsProvider
    {
        IEnumerable<SelectiveSyncSetting> GetAll();

        bool Contains(ServerItemKey serverItemKey);

        SelectiveSyncSetting Get(ServerItemKey serverItemKey);

        bool TryGet(ServerItemKey serverItemKey, out SelectiveSyncSetting selectiveSyncSetting);
    }
}
