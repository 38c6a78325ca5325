/*
 * Produces the next name from a given name and its entry type.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Common.IO
{
    public interface IFileNameGenerator
    {
        string GetNextName(string name, FileSystemEntryType type);
    }
}
