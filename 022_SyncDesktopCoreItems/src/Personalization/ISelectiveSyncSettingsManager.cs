/*
 * Editable selective sync settings: add or update, remove by server item key, and SaveChanges.
 */
namespace Sync.Desktop.Core.Items.Personalization
{
    public interface ISelectiveSyncSettingsManager : ISelectiveSyncSettingsProvider
    {
        void AddOrUpdate(SelectiveSyncSetting addedOrUpdated);

        bool Remove(ServerItemKey serverItemKey);

        void SaveChanges();
    }
}
