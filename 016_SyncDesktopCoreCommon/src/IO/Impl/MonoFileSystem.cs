/*
 * Portable implementation of the disk layer. Deletes call System.IO directly after clearing
 * attributes, and moves go through the Visual Basic file helpers, except a rename that changes only
 * case, which System.IO does. Every access-control, lock and shell-length hook does nothing beyond
 * checking its argument. Two paths count as the same when an ordinal string match succeeds, and the
 * real path of any input is the input unchanged. The base class relies on both rules for its
 * same-path guards and its subfolder tests.
 */
namespace Sync.Desktop.Core.Common.IO.Impl
{
    using System;
    using System.IO;

    using Microsoft.VisualBasic.FileIO;

    using Sync.Common.Contracts;

    using SearchOption = System.IO.SearchOption;

    public class MonoFileSystem : FileSystem
    {
        public override void DeleteFile(string path, bool sendToRecycleBin)
        {
            Guard.NotNullOrEmpty(path, "path");

            if (!File.Exists(path))
            {
                return;
            }

            // Resetting the attributes to Normal clears read-only, which would otherwise make
            // File.Delete fail.
            this.SetFileAttributes(path, FileAttributes.Normal);

            File.Delete(path);
        }

        public override void DeleteFolder(string path, DeleteFolderOption option)
        {
            Guard.NotNullOrEmpty(path, "path");

            // A missing folder returns quietly, so cleanup code such as the access probe can call
            // this without checking first.
            if (!Directory.Exists(path))
            {
                return;
            }

            // Only the top folder's attributes are reset; the entries inside it keep theirs.
            this.SetFolderAttributes(path, FileAttributes.Normal);

            var recursive = option != DeleteFolderOption.ThrowIfNonEmpty;

            Directory.Delete(path, recursive);
        }

        public override void MoveFile(string sourcePath, string destinationPath, bool overwrite)
        {
            Guard.NotNullOrEmpty(sourcePath, "sourcePath");
            Guard.NotNullOrEmpty(destinationPath, "destinationPath");

            if (this.AreTheSamePaths(sourcePath, destinationPath))
            {
                // Moving a file with the same path can cause protection if we use WinAPI.
                return;
            }

            // The helper takes a path that differs only in case for the same file and keeps both.
            if (StringComparer.OrdinalIgnoreCase.Equals(sourcePath, destinationPath))
            {
                File.Move(sourcePath, destinationPath);
                return;
            }

            // Only the exact same-path case is skipped. With overwrite false, an existing
            // destination makes the helper throw.
            Microsoft.VisualBasic.FileIO.FileSystem.MoveFile(sourcePath, destinationPath, overwrite);
        }

        public override void MoveFolder(string sourcePath, string destinationPath)
        {
            Guard.NotNullOrEmpty(sourcePath, "sourcePath");
            Guard.NotNullOrEmpty(destinationPath, "destinationPath");

            if (this.AreTheSamePaths(sourcePath, destinationPath))
            {
                // Moving folder with the same path can cause protection if we use WinAPI.
                return;
            }

            // The helper refuses a path that differs only in case as the same folder.
            if (StringComparer.OrdinalIgnoreCase.Equals(sourcePath, destinationPath))
            {
                Directory.Move(sourcePath, destinationPath);
                return;
            }

            Microsoft.VisualBasic.FileIO.FileSystem.MoveDirectory(sourcePath, destinationPath);
        }

        public override void MoveFolder(string sourcePath, string destinationPath, bool overwrite)
        {
            Guard.NotNullOrEmpty(sourcePath, "sourcePath");
            Guard.NotNullOrEmpty(destinationPath, "destinationPath");

            if (this.AreTheSamePaths(sourcePath, destinationPath))
            {
                // Moving folder with the same path can cause protection if we use WinAPI.
                return;
            }

            // The helper refuses a path that differs only in case as the same folder.
            if (StringComparer.OrdinalIgnoreCase.Equals(sourcePath, destinationPath))
            {
                Directory.Move(sourcePath, destinationPath);
                return;
            }

            Microsoft.VisualBasic.FileIO.FileSystem.MoveDirectory(sourcePath, destinationPath, overwrite);
        }

        public override void CopyDiscretionaryAccessControlListFromParentFolder(string path)
        {
            Guard.NotNullOrEmpty(path, "path");
        }

        public override void LockFolder(string path)
        {
            Guard.NotNullOrEmpty(path, "path");
        }

        /// <summary>
        /// Always false, so callers must treat ACLs as not settable here.
        /// </summary>
        public override bool CanSetDiscretionaryAccessControlList(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            return false;
        }

        public override bool DoesShellPathLengthExceedLimit(int pathLength)
        {
            return false;
        }


        public override void UnlockFolder(string path)
        {
            Guard.NotNullOrEmpty(path, "path");
        }

        /// <summary>
        /// The match keeps case, so "/data/a.txt" and "/data/A.txt" differ and a move between them
        /// renames. "/data/x" and "/data/x/" also differ, because a trailing separator keeps the
        /// same-path guards from matching.
        /// </summary>
        protected override bool AreTheSamePaths(string path1, string path2)
        {
            return StringComparer.Ordinal.Equals(path1, path2);
        }

        /// <summary>
        /// No mapping is done, so IsSubfolderOrEqual and GetDriveInfo work on the path exactly as
        /// given.
        /// </summary>
        protected override string GetRealPath(string path)
        {
            return path;
        }
    }
}
