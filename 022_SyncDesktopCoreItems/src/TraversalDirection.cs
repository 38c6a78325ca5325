namespace Sync.Desktop.Core.Items
{
    public enum TraversalDirection
    {
        Up,
        Down
    }
}
