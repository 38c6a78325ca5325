/*
 * Contract for getting this device's identifier as a string.
 */
namespace Sync.Common.Utils.SystemInfo
{
    public interface IDeviceIDProvider
    {
        string GetDeviceID();
    }
}
