/*
 * Decides which local paths and names the macOS client accepts: it adds ':' to the forbidden
 * characters and rejects paths with an over-long or forbidden segment. It also supplies the file
 * patterns and folder names that are excluded.
 */
using System.Linq;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;

namespace Sync.Desktop.Core.Configuration.Impl
{
    public class MacFileSystemEntryFilter : FileSystemEntryFilterBase
    {
        private const int MaxPathSegmentLength = 255;

        public MacFileSystemEntryFilter()
        {
            ForbiddenLocalPathChars.Add(':');
        }

        public override bool CanMapFolder(LocalPath path)
        {
            Guard.NotNull(path, "path");
            return true;
        }

        protected override bool IsValidLocalFolderPath(LocalPath path)
        {
            return IsValidFilePath(path);
        }

        protected override bool IsValidFilePath(LocalPath path)
        {
            // Skips the first segment of the path. Any later segment longer than 255 characters,
            // or flagged by IsNameForbidden, invalidates the path, so a 256-character file name
            // fails.
            return !path.Skip(1).Any(s => s.Length > MaxPathSegmentLength || IsNameForbidden(s));
        }

        protected override string[] GetExcludedFilesPattern()
        {
            return new[]
            {
                ".", "..", ".DS_Store", "~$*", "*.tmp",
                "sync-access-check.tmp", ".shared", ".localized"
            };
        }

        protected override string[] GetExcludedFolderNames()
        {
            return new[] { ".", "..", "sync-access-check", SpecialFileNames.UserDataInMappedFolder };
        }

        protected override bool HasInvalidEndings(string name)
        {
            // No name is rejected for how it ends.
            return false;
        }
    }
}
