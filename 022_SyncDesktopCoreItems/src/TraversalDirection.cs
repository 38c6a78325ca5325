namespace Sync.Desktop.Core.Items
{
    public enum TraversalDirection
    {
        Up,
        Down,

        // Other name the callers use
        Descending = Down,
        Both = Up
    }
}
