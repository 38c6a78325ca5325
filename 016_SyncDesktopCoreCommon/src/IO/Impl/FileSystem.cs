/*
 * Base disk layer shared by the platform implementations. It copies, renames, checks existence,
 * enumerates, totals folder sizes, probes access and changes attributes using System.IO and the
 * Visual Basic helpers. Subclasses supply deletion, moves, locking, ACL hooks, path comparison and
 * real-path mapping. Every entry it returns goes through the private Convert methods, so paths
 * pass through NormalizePath and times are UTC. Copying with progress recurses through
 * CopySubDirectory and CopyFileWithNotification, which report bytes and finished files to a single
 * callback. TryDeleteFolder and the access probe combine the subclass delete methods with
 * fallbacks and cleanup.
 */
namespace Sync.Desktop.Core.Common.IO.Impl
{
    using System;
    using System.IO;
    using System.Linq;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Utils;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Common.Services.Impl;

    using DriveInfo = Sync.Desktop.Core.Common.IO.DriveInfo;
    using FileInfo = Sync.Desktop.Core.Common.IO.FileInfo;
    using Path = System.IO.Path;
    using SearchOption = System.IO.SearchOption;

    /// <summary>
    /// DriveInfo and FileInfo here are the project's own types, through the aliases above, not the
    /// System.IO ones; the System.IO types are always written fully qualified.
    /// </summary>
    public abstract class FileSystem : Service, IFileSystem
    {
        /// <summary>
        /// Files at or below this size are copied in one call. Larger files are streamed in chunks
        /// of this many bytes, and each chunk is reported as progress.
        /// </summary>
        protected const long FileBufferBatchSize = 5242880; // 5MB

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public char SeparatorChar
        {
            get
            {
                return Path.DirectorySeparatorChar;
            }
        }

        public bool CanCreateSubfoldersAndFilesInFolder(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            if (!this.FolderExists(path))
            {
                return false;
            }

            // Fixed probe names are used inside the target. Being able to create both a subfolder
            // and a file there shows that both kinds of creation are allowed.
            bool canCreateSubfoldersAndFilesInFolder = false;

            var subfolderPath = Path.Combine(path, "sync-access-check");
            var filePath = Path.Combine(path, "sync-access-check.tmp");

            try
            {
                this.CreateFolder(subfolderPath);

                using (this.OpenFile(filePath, FileMode.Create, FileAccess.ReadWrite))
                {
                }

                canCreateSubfoldersAndFilesInFolder = true;
            }
            catch (Exception exception)
            {
                Logger.ErrorException(exception, "Cannot create files");
            }
            finally
            {
                // Cleanup runs either way, but the probe file is deleted only after full success.
                // A failure during cleanup also makes the result false, so true means the probe
                // entries were both created and removed.
                try
                {
                    if (canCreateSubfoldersAndFilesInFolder)
                    {
                        this.DeleteFile(filePath, false);
                    }

                    this.DeleteFolder(
                        subfolderPath,
                        DeleteFolderOption.DeletePermanently);
                }
                catch (Exception exception)
                {
                    Logger.ErrorException(exception, "Cannot delete files");
                    canCreateSubfoldersAndFilesInFolder = false;
                }
            }

            return canCreateSubfoldersAndFilesInFolder;
        }

        public bool CanReadFile(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            return this.CanOpenFile(path, FileAccess.Read);
        }

        public bool CanReadWriteFile(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            return this.CanOpenFile(path, FileAccess.ReadWrite);
        }

        public abstract void DeleteFile(string path, bool sendToRecycleBin);

        public abstract void DeleteFolder(string path, DeleteFolderOption option);

        /// <summary>
        /// Returns the path unchanged in this base class. An override changes every path returned
        /// by the converters, GetFolderFilePaths and GetFileSystemEntryName.
        /// </summary>
        public virtual string NormalizePath(string path)
        {
            Guard.NotNullOrEmpty(path, "path");
            return path;
        }

        public virtual void CopyFile(string sourcePath, string destinationPath, bool overwrite)
        {
            Guard.NotNullOrEmpty(sourcePath, "sourcePath");
            Guard.NotNullOrEmpty(destinationPath, "destinationPath");

            // The same-path guard uses the subclass comparison rule, like every copy and rename in
            // this class.
            if (this.AreTheSamePaths(sourcePath, destinationPath))
            {
                // Moving file with the same path can cause protection if we use WinAPI.
                return;
            }

            File.Copy(sourcePath, destinationPath, overwrite);
        }

        public virtual void CopyFolder(string sourcePath, string destinationPath, bool overwrite)
        {
            Guard.NotNullOrEmpty(sourcePath, "sourcePath");
            Guard.NotNullOrEmpty(destinationPath, "destinationPath");

            if (this.AreTheSamePaths(sourcePath, destinationPath))
            {
                // Moving folder with the same path can cause protection if we use WinAPI.
                return;
            }

            // Copies without progress. The overload below walks the tree itself so that it can
            // report.
            Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(sourcePath, destinationPath, overwrite);
        }

        public virtual void CopyFolder(
            string sourcePath, 
            string destinationPath, 
            bool overwrite, 
            Action<long, int> copyAction)
        {
            Guard.NotNullOrEmpty(sourcePath, "sourcePath");
            Guard.NotNullOrEmpty(destinationPath, "destinationPath");

            if (this.AreTheSamePaths(sourcePath, destinationPath))
            {
                // Moving folder with the same path can cause protection if we use WinAPI.
                return;
            }

            // The source's contents go directly under the destination. Copying "C:\a" to "D:\b"
            // puts "C:\a\x\y.txt" at "D:\b\x\y.txt".
            var sourceDirectory = new DirectoryInfo(sourcePath);
            var destinationDirectory = Directory.CreateDirectory(destinationPath);

            // At each level, subfolders are copied before files, and each file reports through
            // copyAction as soon as it finishes.
            foreach (DirectoryInfo directoryInDirectory in sourceDirectory.GetDirectories())
            {
                this.CopySubDirectory(directoryInDirectory, destinationDirectory, overwrite, copyAction);
            }

            foreach (var fileInDirectory in sourceDirectory.GetFiles())
            {
                this.CopyFileWithNotification(fileInDirectory, destinationDirectory, overwrite, copyAction);
            }
        }

        public abstract bool CanSetDiscretionaryAccessControlList(string path);

        public abstract bool DoesShellPathLengthExceedLimit(int pathLength);

        public abstract void UnlockFolder(string path);

        public abstract void CopyDiscretionaryAccessControlListFromParentFolder(string path);

        public virtual void CreateFolder(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            // Creates any missing parent folders and does nothing if the folder already exists.
            Directory.CreateDirectory(path);
        }

        public bool TryDeleteFolder(string path)
        {
            Guard.NotNullOrEmpty(path, "path");
            if (!this.FolderExists(path))
            {
                Logger.Debug("Folder does not exist: '{0}'. Skipping deletion.", path);
                return true;
            }

            try
            {
                Logger.Debug("Deleting '{0}'.", path);
                // The whole tree is tried first in one call. On any failure the code falls back to
                // deleting entry by entry, so that as much as possible is removed.
                this.DeleteFolder(path, DeleteFolderOption.DeletePermanently);
                Logger.Debug("Folder tree '{0}' deleted.", path);
                return true;
            }
            catch (Exception exception)
            {
                Logger.DebugException(exception, "Failed to delete folder tree '{0}'. Will attempt to delete contents.", path);
            }

            var hadErrors = false;

            // attempt to delete files individually
            System.Collections.Generic.List<FileSystemEntryInfo> folderEntries;
            try
            {
                folderEntries = this.GetFolderEntires(path, "*", SearchOption.AllDirectories).ToList();
            }
            catch (Exception exception)
            {
                Logger.DebugException(exception, "Failed to list contents of '{0}'", path);
                return false;
            }

            // delete folder entries, starting with longest path.
            folderEntries.Sort(
                (left, right) =>
                right.Path.Length.CompareTo(left.Path.Length));

            // Putting longer paths first places children before their parents, for example
            // "C:\d\a\b.txt" before "C:\d\a", so each folder is empty when its turn comes. The
            // list is fully built before any deletion so that deleting does not disturb the
            // enumeration. The root folder is not among the entries, so this path leaves it in
            // place.
            foreach (var entry in folderEntries)
            {
                try
                {
                    if (entry is FolderInfo)
                    {
                        this.DeleteFolder(entry.Path, DeleteFolderOption.DeletePermanently);
                    }
                    else
                    {
                        this.DeleteFile(entry.Path, false);
                    }
                }
                catch (Exception exception)
                {
                    Logger.DebugException(exception, "Failed to delete entry '{0}'", entry);
                    hadErrors = true;
                }
            }

            Logger.Debug("Delete complete. Had errors: {0}", hadErrors);
            // A single failed entry makes the result false, but the remaining entries are still
            // attempted.
            return !hadErrors;
        }

        public virtual bool FileExists(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            return File.Exists(path);
        }

        public bool FileSystemEntryExists(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            return this.FileExists(path) || this.FolderExists(path);
        }

        public virtual bool FolderExists(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            return Directory.Exists(path);
        }

        public abstract void MoveFile(string sourcePath, string destinationPath, bool overwrite);

        public abstract void MoveFolder(string sourcePath, string destinationPath);

        public abstract void MoveFolder(string sourcePath, string destinationPath, bool overwrite);

        public bool IsSubfolderOrEqual(string parentPath, string childPath)
        {
            Guard.NotNullOrEmpty(parentPath, "parentPath");
            Guard.NotNullOrEmpty(childPath, "childPath");

            // Walks up from the child through each parent and compares each with the parent path
            // by AreTheSamePaths. For "C:\data" and "C:\data\a\b" it tests C:\data\a\b, then
            // C:\data\a, then C:\data, and returns true. Neither path has to exist.
            var parentFullPath = new DirectoryInfo(this.GetRealPath(parentPath)).FullName;
            var directoryInfo = new DirectoryInfo(this.GetRealPath(childPath));

            while (directoryInfo != null)
            {
                if (this.AreTheSamePaths(directoryInfo.FullName, parentFullPath))
                {
                    return true;
                }

                directoryInfo = directoryInfo.Parent;
            }

            return false;
        }

        public virtual bool IsNetworkPath(string path)
        {
            // Only checks for a leading backslash, which matches UNC paths such as \\server\share.
            return path.StartsWith(@"\");
        }

        public virtual FileInfo GetFileInfo(string path)
        {
            Guard.NotNullOrEmpty(path, "path");
            var file = new System.IO.FileInfo(path);
            // Returns null, not an exception, when the file is missing.
            return !file.Exists ? null : this.Convert(file);
        }

        public string GetFileSystemEntryName(string path)
        {
            Guard.NotNullOrEmpty(path, "path");
            return Path.GetFileName(this.NormalizePath(path));
        }

        public virtual System.Collections.Generic.IEnumerable<FileSystemEntryInfo> GetFolderEntires(string path)
        {
            Guard.NotNullOrEmpty(path, "path");
            // Lists direct children only, and does so lazily. Each item becomes a FolderInfo or a
            // FileInfo through the Convert dispatch.
            return new DirectoryInfo(path).EnumerateFileSystemInfos().Select(this.Convert);
        }

        public virtual System.Collections.Generic.IEnumerable<FileSystemEntryInfo> GetFolderEntires(
            string path,
            string searchPattern,
            SearchOption searchOption)
        {
            Guard.NotNullOrEmpty(path, "path");
            Guard.NotNull(searchPattern, "searchPattern");

            // Uses the same conversion as above but adds a pattern and a depth. TryDeleteFolder
            // passes "*" with AllDirectories to list the whole tree below the path, not including
            // the path itself.
            return new DirectoryInfo(path).EnumerateFileSystemInfos(searchPattern, searchOption).Select(this.Convert);
        }

        public virtual DriveInfo GetDriveInfo(string path)
        {
            Guard.NotNull(path, "path");

            // The drive comes from the root of the path's directory. "C:\data\x.txt" gives the
            // directory "C:\data" and the root "C:\", so the drive "C:\" is described.
            path = this.GetRealPath(path);
            var fileInfo = new System.IO.FileInfo(path);

            return Convert(new System.IO.DriveInfo(fileInfo.Directory.Root.Name));
        }

        public string GetTempPath()
        {
            return Path.GetTempPath();
        }

        public virtual bool IsFolderEmpty(string folderPath)
        {
            Guard.NotNullOrEmpty(folderPath, "folderPath");

            // Counts files and folders alike, hidden ones included. A missing folder throws
            // instead of being reported as empty.
            var fileSystemEntries = Directory.GetFileSystemEntries(folderPath);

            return !fileSystemEntries.Any();
        }

        public virtual System.Collections.Generic.IEnumerable<string> GetFolderFilePaths(string path, string searchPattern = null)
        {
            Guard.NotNullOrEmpty(path, "path");

            string[] filePaths;

            // A null or empty pattern lists every file. In both cases only the top level is
            // searched and each path is normalized.
            if (string.IsNullOrEmpty(searchPattern))
            {
                filePaths = Directory.GetFiles(path);
            }
            else
            {
                filePaths = Directory.GetFiles(path, searchPattern);
            }

            return filePaths.Select(this.NormalizePath);
        }

        public virtual FolderInfo GetFolderInfo(string path)
        {
            Guard.NotNullOrEmpty(path, "path");
            var directoryInfo = new DirectoryInfo(path);

            // Returns null when the folder is missing, like GetFileInfo.
            return directoryInfo.Exists ? this.Convert(directoryInfo) : null;
        }

        public ExtendedFolderInfo GetExtendedFolderInfo(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            if (!this.FolderExists(path))
            {
                throw new FileNotFoundException("File not found", path);
            }

            // Totals are built by recursing into each child folder and adding its totals, then
            // adding each direct file's size and a count of one. A folder holding a.txt (100
            // bytes) and sub\b.txt (50 bytes) gives 150 bytes and 2 files.
            long overallSize = 0;
            var numberOfFiles = 0;
            var numberOfSubfolders = 0;

            this.GetFolderEntires(path).ForEach(entryInfo =>
                Switch.OnType(entryInfo)
                    .Case<FolderInfo>(folderInfo =>
                    {
                        try
                        {
                            // A subfolder that cannot be read is logged and adds nothing, so the
                            // totals can come out low instead of the call failing.
                            var dInfo = this.GetExtendedFolderInfo(folderInfo.Path);
                            overallSize += dInfo.Size;
                            numberOfFiles += dInfo.NumberOfFiles;
                            numberOfSubfolders += dInfo.NumberOfSubFolders + 1;
                        }
                        catch (Exception exception)
                        {
                            Logger.DebugException(exception, "Can't get information about folder {0}", folderInfo.Path);
                        }
                        return;
                    })
                    .Case<FileInfo>(fileInfo =>
                    {
                        try
                        {
                            overallSize += fileInfo.Size;
                            ++numberOfFiles;
                        }
                        catch (Exception exception)
                        {
                            Logger.DebugException(exception, "Can't get information about file {0}", fileInfo.Path);
                        }
                        return;
                    })
            );

            // The protected overload, which subclasses may replace, wraps the totals with the
            // folder's own metadata.
            return this.GetExtendedFolderInfo(path, overallSize, numberOfFiles, numberOfSubfolders);
        }

        public virtual string GetParentFolderPath(string path)
        {
            Guard.NotNullOrEmpty(path, "path");
            // Path.GetDirectoryName returns null for a root such as "C:\", so callers must allow a
            // null parent.
            return Path.GetDirectoryName(path);
        }

        public virtual System.Collections.Generic.IEnumerable<FolderInfo> GetSubFolders(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            return new DirectoryInfo(path).EnumerateDirectories().Select(this.Convert);
        }

        public virtual Stream OpenFile(string path, FileMode mode)
        {
            Guard.NotNullOrEmpty(path, "path");
            // These overloads use the FileStream defaults for anything not passed in, and those
            // defaults share the file for reading only.
            return new FileStream(path, mode);
        }

        public virtual Stream OpenFile(string path, FileMode mode, FileAccess access)
        {
            Guard.NotNullOrEmpty(path, "path");
            return new FileStream(path, mode, access);
        }

        public virtual Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Guard.NotNullOrEmpty(path, "path");
            return new FileStream(path, mode, access, share);
        }

        public virtual void RenameFile(string sourcePath, string newName)
        {
            Guard.NotNullOrEmpty(sourcePath, "sourcePath");
            Guard.NotNullOrEmpty(newName, "newName");

            // The new path is built only for the same-path check; the rename itself takes just the
            // new name. A root or a bare file name has no parent and is rejected.
            var parentSourcePath = Path.GetDirectoryName(sourcePath);

            if (string.IsNullOrEmpty(parentSourcePath))
            {
                throw new ArgumentException("Source path should be absolute and not a root path", "parentSourcePath");
            }

            string newPath = Path.Combine(parentSourcePath, newName);

            // The comparison follows the subclass rule. With a case-insensitive rule, renaming
            // "a.txt" to "A.txt" is skipped as a no-op.
            if (this.AreTheSamePaths(sourcePath, newPath))
            {
                // Moving folder with the same path can cause protection if we use WinAPI.
                return;
            }

            Microsoft.VisualBasic.FileIO.FileSystem.RenameFile(sourcePath, newName);
        }

        public virtual void RenameFolder(string sourcePath, string newName)
        {
            Guard.NotNullOrEmpty(sourcePath, "sourcePath");
            Guard.NotNullOrEmpty(newName, "newName");

            var parentSourcePath = Path.GetDirectoryName(sourcePath);

            if (string.IsNullOrEmpty(parentSourcePath))
            {
                throw new ArgumentException("Source path should be absolute and not a root path", "parentSourcePath");
            }

            string newPath = Path.Combine(parentSourcePath, newName);

            if (this.AreTheSamePaths(sourcePath, newPath))
            {
                // Moving folder with the same path can cause protection if we use WinAPI.
                return;
            }

            Microsoft.VisualBasic.FileIO.FileSystem.RenameDirectory(sourcePath, newName);
        }

        public virtual void SetFileAttributes(string path, FileAttributes attributes)
        {
            Guard.NotNullOrEmpty(path, "path");

            File.SetAttributes(path, attributes);
        }

        public virtual void UnlockFile(string path)
        {
            Guard.NotNullOrEmpty(path, "path");
            // Normal replaces every attribute at once, so read-only, hidden and system flags are
            // all cleared together.
            this.SetFileAttributes(path, FileAttributes.Normal);
        }

        public virtual void SetFolderAttributes(string path, FileAttributes attributes)
        {
            Guard.NotNullOrEmpty(path, "path");
            var directoryInfo = new DirectoryInfo(path);
            directoryInfo.Attributes = attributes;
        }

        public virtual void SetFileLastModifiedDate(string path, DateTime lastModifiedDate)
        {
            Guard.NotNullOrEmpty(path, "path");
            // The value is written as UTC, to match the UTC last-write times the converters read
            // back.
            File.SetLastWriteTimeUtc(path, lastModifiedDate);
        }

        public void SetDirectorySecurity(string path, System.Security.AccessControl.DirectorySecurity security)
        {
            Guard.NotNullOrEmpty(path, "path");
            Guard.NotNull(security, "security");

            Directory.SetAccessControl(path, security);
        }

        public void TouchFile(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            // OpenOrCreate makes an empty file if none exists and leaves an existing file's
            // contents alone. The stream is closed straight away.
            using (this.OpenFile(path, FileMode.OpenOrCreate))
            {
            }
        }

        protected static DriveInfo Convert(System.IO.DriveInfo source)
        {
            // A drive is flagged as fixed from DriveType.Fixed, and free space is the amount
            // available to the current user. The root times here are local time, unlike the UTC
            // times in entry snapshots.
            return new DriveInfo(
                source.Name, 
                source.RootDirectory.CreationTime, 
                source.RootDirectory.LastWriteTime, 
                source.DriveType == DriveType.Fixed, 
                source.AvailableFreeSpace);
        }

        protected static void InvokeCopyAction(Action<long, int> copyAction, long batchSize, int numberOfFiles)
        {
            // The callback receives the bytes just copied and the number of files just finished;
            // either value may be zero. A null callback turns reporting off.
            if (copyAction != null)
            {
                copyAction(batchSize, numberOfFiles);
            }
        }

        protected abstract bool AreTheSamePaths(string path1, string path2);

        public abstract void LockFolder(string path);

        protected virtual void CopyFileBatched(string sourceFilePath, string destFileName, bool overwrite, Action<long, int> copyAction)
        {
            // Each batched copy uses one buffer of FileBufferBatchSize. A 12 MB file reports
            // (5242880, 0) twice, then (2097152, 0), then (0, 1) after the loop ends, so adding up
            // all calls gives total bytes and total files.
            var buffer = new byte[FileSystem.FileBufferBatchSize];
            using (var source = OpenFile(sourceFilePath, FileMode.Open, FileAccess.Read))
            {
                // Without overwrite, CreateNew throws if the destination exists, which matches
                // what CopyTo does on the small-file path.
                using (var destination = OpenFile(destFileName, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write))
                {
                    int numberOfReadBytes;
                    while ((numberOfReadBytes = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Only the bytes actually read are written and reported, since Read may
                        // return fewer bytes than the buffer holds.
                        destination.Write(buffer, 0, numberOfReadBytes);
                        InvokeCopyAction(copyAction, numberOfReadBytes, 0);
                    }

                    InvokeCopyAction(copyAction, 0, 1);
                }
            }
        }

        protected virtual ExtendedFolderInfo GetExtendedFolderInfo(string path, long overallSize, int numberOfFiles, int numberOfSubfolders)
        {
            // The folder's own times and attributes are read fresh from disk here, and its full
            // path is normalized like every other returned entry.
            var directoryInfo = new DirectoryInfo(path);

            return new ExtendedFolderInfo(
                this.NormalizePath(directoryInfo.FullName),
                directoryInfo.CreationTimeUtc,
                directoryInfo.LastWriteTimeUtc,
                directoryInfo.Attributes,
                null,
                overallSize,
                numberOfFiles,
                numberOfSubfolders);
        }

        protected abstract string GetRealPath(string path);

        private FolderInfo Convert(DirectoryInfo source)
        {
            return new FolderInfo(
                this.NormalizePath(source.FullName),
                source.CreationTimeUtc,
                source.LastWriteTimeUtc,
                source.Attributes,
                null);
        }

        private FileInfo Convert(System.IO.FileInfo source)
        {
            return new FileInfo(
                this.NormalizePath(source.FullName),
                source.CreationTimeUtc,
                source.LastWriteTimeUtc,
                source.Length,
                source.IsReadOnly,
                source.Attributes,
                null);
        }

        private FileSystemEntryInfo Convert(System.IO.FileSystemInfo source)
        {
            // Anything that is not a DirectoryInfo is treated as a file.
            return source is DirectoryInfo ? this.Convert((DirectoryInfo)source) : this.Convert((System.IO.FileInfo)source);
        }

        private void CopyFileWithNotification(
            System.IO.FileInfo sourceFile, 
            DirectoryInfo destination, 
            bool overwrite, 
            Action<long, int> copyAction)
        {
            var destFileName = Path.Combine(destination.FullName, sourceFile.Name);
            // A small file is copied in one CopyTo call and reports its whole length and one
            // finished file together. A larger file is streamed, so its progress arrives one chunk
            // at a time.
            if (sourceFile.Length <= FileSystem.FileBufferBatchSize)
            {
                sourceFile.CopyTo(destFileName, overwrite);
                InvokeCopyAction(copyAction, sourceFile.Length, 1);
            }
            else
            {
                CopyFileBatched(sourceFile.FullName, destFileName, overwrite, copyAction);
            }
        }

        private void CopySubDirectory(
            DirectoryInfo source, 
            DirectoryInfo destination, 
            bool overwrite, 
            Action<long, int> copyAction)
        {
            // CreateSubdirectory makes the matching destination folder and does not fail if it
            // already exists. The folder's contents are then copied depth-first.
            var newDestinationDirectory = destination.CreateSubdirectory(source.Name);

            foreach (var subdirectory in source.GetDirectories())
            {
                this.CopySubDirectory(subdirectory, newDestinationDirectory, overwrite, copyAction);
            }

            foreach (var file in source.GetFiles())
            {
                this.CopyFileWithNotification(file, newDestinationDirectory, overwrite, copyAction);
            }
        }

        private bool CanOpenFile(string path, FileAccess fileAccess)
        {
            try
            {
                // The stream is disposed as the using block exits, so the check holds no handle
                // afterwards. True only means the open succeeded at that moment.
                using (this.OpenFile(path, FileMode.Open, fileAccess))
                {
                    return true;
                }
            }

            // If file does not exist or other access errors that's why we just catch everything.
            catch
            {
                return false;
            }
        }
    }
}
