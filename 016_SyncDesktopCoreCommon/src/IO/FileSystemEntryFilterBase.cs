/*
 * Common rules of the file system entry filters: an entry is ignored when its name matches one of
 * the excluded file patterns ("*" and "?" wildcards, case-insensitive) or excluded folder names,
 * and a local entry also when its path is not valid on this file system. Subclasses give the
 * exclusions and the path rules of their platform.
 */
namespace Sync.Desktop.Core.Common.IO
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Desktop.Core.Configuration;

    public abstract class FileSystemEntryFilterBase : IFileSystemEntryFilter
    {
        private Regex excludedFilesRegex;
        private HashSet<string> excludedFolderNames;

        protected FileSystemEntryFilterBase()
        {
            ForbiddenLocalPathChars = new HashSet<char>(System.IO.Path.GetInvalidFileNameChars());
        }

        /// <summary>
        /// Characters that may not stand in a local file or folder name.
        /// </summary>
        protected ISet<char> ForbiddenLocalPathChars { get; private set; }

        public bool ShouldIgnoreFile(ServerPath serverPath)
        {
            Guard.NotNull(serverPath, "serverPath");

            return IsExcludedFileName(serverPath.Name);
        }

        public bool ShouldIgnoreFolder(ServerPath serverPath)
        {
            Guard.NotNull(serverPath, "serverPath");

            return IsExcludedFolderName(serverPath.Name);
        }

        public bool ShouldIgnoreFile(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            return IsExcludedFileName(localPath.Name) || !IsValidFilePath(localPath);
        }

        public bool ShouldIgnoreFolder(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            return IsExcludedFolderName(localPath.Name) || !IsValidLocalFolderPath(localPath);
        }

        public abstract bool CanMapFolder(LocalPath path);

        protected abstract bool IsValidLocalFolderPath(LocalPath path);

        protected abstract bool IsValidFilePath(LocalPath path);

        protected abstract string[] GetExcludedFilesPattern();

        protected abstract string[] GetExcludedFolderNames();

        /// <summary>
        /// True for a name that ends in a way the file system does not keep (a dot or a space).
        /// </summary>
        protected virtual bool HasInvalidEndings(string name)
        {
            return name.EndsWith(".") || name.EndsWith(" ");
        }

        protected bool IsNameForbidden(string name)
        {
            return name.Any(ForbiddenLocalPathChars.Contains) || HasInvalidEndings(name);
        }

        private bool IsExcludedFileName(string name)
        {
            if (excludedFilesRegex == null)
            {
                var patterns = GetExcludedFilesPattern().Select(p => Regex.Escape(p).Replace(@"\*", ".*").Replace(@"\?", "."));
                excludedFilesRegex = new Regex("^(" + string.Join("|", patterns) + ")$", RegexOptions.IgnoreCase);
            }

            return name != null && excludedFilesRegex.IsMatch(name);
        }

        private bool IsExcludedFolderName(string name)
        {
            if (excludedFolderNames == null)
            {
                excludedFolderNames = new HashSet<string>(GetExcludedFolderNames(), System.StringComparer.OrdinalIgnoreCase);
            }

            return name != null && excludedFolderNames.Contains(name);
        }
    }
}
