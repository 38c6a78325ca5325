/*
 * Checks paths and single names for support and returns a fixed path of the same Path subtype.
 */
namespace Sync.Desktop.Core.Items.UnsupportedNames
{
    using Sync.Common.Entities.FileSystem;

    public interface ISupportedPathsManager
    {
        bool IsPathSupported(Path path);
        T GetFixedPath<T>(T path) where T : Path;
        bool IsPathNameSupported(string name);
    }
}
