/*
 * Keys by which client lists can be sorted.
 */
namespace Sync.Common.Entities
{
  public enum ClientSortableProperties
  {
    Version,
    DeviceName,
    DeviceModel,
    OSType,
    OS,
    UserDisplayName,
    LastActivityDate
  }
}
