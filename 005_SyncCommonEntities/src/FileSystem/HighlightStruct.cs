namespace Sync.Common.Entities.FileSystem
{
    /// <summary>
    /// A stretch of a search result's text that matched the query: where it starts and where it ends.
    /// </summary>
    public struct HighlightStruct
    {
        public HighlightStruct(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Start { get; }

        public int End { get; }
    }
}
