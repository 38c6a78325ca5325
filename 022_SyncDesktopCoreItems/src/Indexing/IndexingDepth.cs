namespace Sync.Desktop.Core.Items.Indexing
{
    public enum IndexingDepth
    {
        Self,
        Children,
        Descendants,
    }
}
