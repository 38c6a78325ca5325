namespace Sync.Desktop.Core.Items.UnsupportedNames.Impl
{
    using System.Linq;
    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;

    /// <summary>
    /// Tells which item names this machine's file system can hold: a name that is empty, "." or "..", or that holds a
    /// character the file system refuses, is not supported; its fixed form has each such character replaced by '_'.
    /// </summary>
    public sealed class SupportedPathsManager : ISupportedPathsManager
    {
        private const char ReplacementChar = '_';
        private static readonly char[] InvalidNameChars = System.IO.Path.GetInvalidFileNameChars();

        public bool IsPathSupported(Path path)
        {
            Guard.NotNull(path, "path");

            for (var current = path; current != null && !current.IsRoot; current = current.Parent)
            {
                if (!IsPathNameSupported(current.Name))
                {
                    return false;
                }
            }

            return true;
        }

        public T GetFixedPath<T>(T path) where T : Path
        {
            Guard.NotNull(path, "path");

            if (path.Parent == null || IsPathNameSupported(path.Name))
            {
                return path;
            }

            var fixedName = path.Name == "." || path.Name == ".."
                ? new string(ReplacementChar, path.Name.Length)
                : new string(path.Name.Select(c => InvalidNameChars.Contains(c) ? ReplacementChar : c).ToArray());

            return (T)path.Parent.Append(fixedName.Length == 0 ? ReplacementChar.ToString() : fixedName);
        }

        public bool IsPathNameSupported(string name)
        {
            return !string.IsNullOrEmpty(name) && name != "." && name != ".." && name.IndexOfAny(InvalidNameChars) < 0;
        }
    }
}
