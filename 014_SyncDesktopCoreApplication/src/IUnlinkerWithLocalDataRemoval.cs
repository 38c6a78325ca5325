/*
 * Extends IUnlinker with an unlink that also removes local data.
 */
namespace Sync.Desktop.Core.Application
{
    public interface IUnlinkerWithLocalDataRemoval : IUnlinker
    {
        void UnlinkAndRemoveLocalData();
    }
}
