/*
 * Adapts the shared Mono file system to macOS by asking Foundation's NSUrl resource values and
 * NSFileManager for volume facts, locality, moves and file flags. GetDriveInfo and IsNetworkPath
 * first settle on an existing folder, the path itself or else its parent, then read resource keys
 * through GetNSUrlAttributeValue, which falls back to a caller-given default. NormalizePath relies
 * on AreTheSamePaths, whose comparer depends on the file system type resolved for each path.
 */
namespace Sync.Desktop.Mac.Impl
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Text;
    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Utils;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Common.IO.Impl;
    using Sync.Desktop.Core.Common.IO;
    using Path = System.IO.Path;

    public sealed class MacFileSystem : MonoFileSystem
    {
        /// <summary>
        /// Shared by every instance; tells AreTheSamePaths which macOS file system type each path
        /// lives on.
        /// </summary>
        private static readonly OsxFileSystemTypeResolver OsxFileSystemTypeResolver = new OsxFileSystemTypeResolver();
        private static readonly HfsPlusSpecificStringComparer HfsPlusSpecificStringComparer = new HfsPlusSpecificStringComparer();

        /// <summary>
        /// A path that is not an existing folder is replaced by its parent, so a file not yet
        /// created in an existing folder still works; if neither exists an ArgumentException is
        /// thrown. The volume root found from that folder serves every later lookup.
        /// </summary>
        public override global::Sync.Desktop.Core.Common.IO.DriveInfo GetDriveInfo(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            string folderPath = null;

            if (this.FolderExists(path))
            {
                folderPath = path;
            }
            else
            {
                var parentPath = Path.GetDirectoryName(path);

                if (!this.FolderExists(parentPath))
                {
                    throw new ArgumentException($"Path and parent path do not exist for {path}");
                }

                folderPath = parentPath;
            }

            Foundation.NSUrl volumeUrl = GetNSUrlAttributeValue<Foundation.NSUrl>(folderPath, Foundation.NSUrl.VolumeURLKey, null);
            var volumePath = volumeUrl?.Path;

            // A missing removable flag defaults to false, so a volume counts as fixed unless it
            // reports itself removable.
            var isFixed = GetNSUrlAttributeValue(volumePath, Foundation.NSUrl.VolumeIsRemovableKey, Foundation.NSNumber.FromBoolean(false)).IsEqualTo(Foundation.NSNumber.FromBoolean(false));

            var creationDate = GetNSUrlAttributeValue<Foundation.NSDate>(volumePath, Foundation.NSUrl.VolumeCreationDateKey, null);
            var modificationDate = GetNSUrlAttributeValue<Foundation.NSDate>(volumePath, Foundation.NSUrl.ContentModificationDateKey, null);
            var availableCapacity = GetNSUrlAttributeValue<Foundation.NSNumber>(volumePath, Foundation.NSUrl.VolumeAvailableCapacityKey, 0);

            // Dates the volume does not report become new DateTime(), which equals
            // DateTime.MinValue; the capacity defaults to 0 bytes.
            return new global::Sync.Desktop.Core.Common.IO.DriveInfo(volumePath, creationDate?.NSDateToDateTime() ?? new DateTime(), modificationDate?.NSDateToDateTime() ?? new DateTime(), isFixed, availableCapacity.LongValue);
        }

        public override bool IsNetworkPath(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            // SMB-style paths, with or without a leading slash and in any letter case, count as
            // network paths without touching the disk.
            if (path.StartsWith("smb:", StringComparison.OrdinalIgnoreCase) ||
                path.StartsWith("/smb:", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            string parentFolderPath = null;

            if (this.FolderExists(path))
            {
                parentFolderPath = path;
            }
            else
            {
                var parentPath = Path.GetDirectoryName(path);

                if (!this.FolderExists(parentPath))
                {
                    throw new ArgumentException($"Path and parent path do not exist for {path}");
                }

                parentFolderPath = parentPath;
            }

            // True when the folder's volume does not report itself local; a lookup that yields
            // nothing also counts as network, because the default is false.
            return GetNSUrlAttributeValue(parentFolderPath, Foundation.NSUrl.VolumeIsLocalKey, Foundation.NSNumber.FromBoolean(false)).IsEqualTo(Foundation.NSNumber.FromBoolean(false));
        }

        public override string NormalizePath(string path)
        {
            string normalizedString;
            // Paths already in Form C come back unchanged. Otherwise the composed form, e.g. 'e'
            // plus a combining acute accent becoming a single 'é', is used only when
            // AreTheSamePaths accepts it as the same path; a failed normalization or comparison
            // keeps the input.
            if (path.IsNormalizedSafe(NormalizationForm.FormC))
            {
                return path;
            }
            else if (path.TryNormalize(NormalizationForm.FormC, out normalizedString) && this.AreTheSamePaths(path, normalizedString))
            {
                return normalizedString;
            }
            else
            {
                return path;
            }
        }

        public override void MoveFile(string sourcePath, string destinationPath, bool overwrite)
        {
            Foundation.NSError error = null;
            // No destination: a plain move. Existing destination with overwrite: remove it, then
            // move. Without overwrite: IOException. NSFileManager failures surface as
            // InvalidOperationException carrying the NSError code.
            if (!this.FileExists(destinationPath))
            {
                if (!Foundation.NSFileManager.DefaultManager.Move(sourcePath, destinationPath, out error))
                {
                    throw new System.InvalidOperationException($"Failed to move file: {error.Code}");
                }
            }
            else if (overwrite)
            {
                if (!Foundation.NSFileManager.DefaultManager.Remove(destinationPath, out error))
                {
                    throw new System.InvalidOperationException($"Failed to move file: {error.Code}");
                }

                if (!Foundation.NSFileManager.DefaultManager.Move(sourcePath, destinationPath, out error))
                {
                    throw new System.InvalidOperationException($"Failed to move file: {error.Code}");
                }
            }
            else
            {
                throw new IOException($"{destinationPath} already exists");
            }
        }

        public override void UnlockFile(string path)
        {
            Guard.NotNullOrEmpty(path, "path");
            // The base unlock runs first; then the immutable and busy attributes are cleared
            // through NSFileManager, and a refusal raises IOException with the error code.
            base.UnlockFile(path);

            var attribs = new Foundation.NSFileAttributes();
            attribs.Immutable = false;
            attribs.Busy = false;

            Foundation.NSError error = null;
            if (!Foundation.NSFileManager.DefaultManager.SetAttributes(attribs, path, out error))
            {
                throw new IOException($"Failed to set file attributes for {path}. Error code {error.Code}");
            }
        }

        protected override bool AreTheSamePaths(string path1, string path2)
        {
            var fsType1 = OsxFileSystemTypeResolver.ResolveByPath(path1);
            var fsType2 = OsxFileSystemTypeResolver.ResolveByPath(path2);

            // Paths that resolve to different file system types never compare equal, whatever
            // their text.
            if (fsType1 != fsType2)
            {
                return false;
            }

            var comparer = HfsPlusSpecificStringComparer as StringComparer;
            // HFS+ paths use the normalized, case-insensitive Unicode comparer; every other type
            // keeps the shared HfsPlusSpecificStringComparer.
            if (fsType1 == OsxFileSystemType.HFSPlus)
            {
                comparer = UnicodeStringComparer.NormalizedIgnoreCase;
            }

            return comparer.Equals(path1, path2);
        }

        /// <summary>
        /// Builds a file URL, treated as a directory by default, and reads one resource value. A
        /// failed lookup or a null value returns defaultValue; a value of another type makes the
        /// cast throw InvalidCastException.
        /// </summary>
        private static T GetNSUrlAttributeValue<T>(string path, Foundation.NSString resourceKey, T defaultValue, bool isDirectory = true) where T : Foundation.NSObject
        {
            Foundation.NSObject result = null;
            if (new Foundation.NSUrl(path, isDirectory).TryGetResource(resourceKey, out result) && result != null)
            {
                return (T)result;
            }

            return defaultValue;
        }
    }
}
