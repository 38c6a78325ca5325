/*
 * Mutable pair of an editor file state and the local file path.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Application.Entities
{
    public class EditorFileStateInfo
    {
        public EditorFileState State { get; set; }

        public LocalPath FilePath { get; set; }
    }
}
