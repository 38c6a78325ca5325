using Foundation;

namespace Sync.Desktop.Mac
{
    [Register("UnifiedLoginWindow")]
    partial class UnifiedLoginWindow
    {
    }
}
