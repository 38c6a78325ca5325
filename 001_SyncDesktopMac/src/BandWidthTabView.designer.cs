using Foundation;

namespace Sync.Desktop.Mac
{
    [Register("BandWidthTabView")]
    partial class BandWidthTabView
    {
    }
}
