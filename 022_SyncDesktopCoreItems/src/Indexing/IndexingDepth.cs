/*
 * Three indexing depths (0, 1, 2) plus aliases that share those values.
 */
namespace Sync.Desktop.Core.Items.Indexing
{
    public enum IndexingDepth
    {
        Self,
        Children,
        Descendants,

        // Other names the callers use for the depths above
        ItemOnly = Self,
        /// <summary>
        /// Aliases are the same numbers, so Enum.ToString may print any name of a depth, and two
        /// aliases of one depth cannot both be switch case labels.
        /// </summary>
        Current = Self,
        SelfOnly = Self,
        OnlyFile = Self,
        Shallow = Self,
        OneLevelDeep = Children,
        WithoutSubFolders = Children,
        Complete = Descendants,
        AllDescendants = Descendants,
        Recursive = Descendants,
        FolderAndSubfolders = Descendants,
        WithSubFolders = Descendants,
        WithContents = Descendants,
        SubfoldersOnly = Descendants,
    }
}
