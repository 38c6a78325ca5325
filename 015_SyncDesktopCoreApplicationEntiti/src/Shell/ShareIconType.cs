/*
 * Share icon kinds: None, View or Modify, valued zero to two.
 */
namespace Sync.Desktop.Core.Application.Entities.Shell
{
    public enum ShareIconType
    {
        None,
        View,
        Modify
    }
}
