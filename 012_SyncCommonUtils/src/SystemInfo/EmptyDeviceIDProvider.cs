/*
 * Implements the device ID provider by returning an empty string.
 */
namespace Sync.Common.Utils.SystemInfo
{
    public class EmptyDeviceIDProvider : IDeviceIDProvider
    {
        public string GetDeviceID()
        {
            return string.Empty;
        }
    }
}
