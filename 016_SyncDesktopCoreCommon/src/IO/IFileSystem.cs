/*
 * Puts file and folder operations on string paths behind one interface: existence and permission
 * checks; copying, moving, renaming and deleting; changes to attributes, timestamps and access
 * control lists; locking; and listing folder contents. Callers get streams through OpenFile, which
 * takes the same FileMode, FileAccess and FileShare options as System.IO.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;

namespace Sync.Desktop.Core.Common.IO
{
    public interface IFileSystem
    {
        /// <summary>
        /// Exposed so that callers building paths need not assume the platform's separator.
        /// </summary>
        char SeparatorChar { get; }
        
		bool CanCreateSubfoldersAndFilesInFolder(string path);
		
		bool CanReadFile(string path);

		bool CanReadWriteFile(string path);

		void CopyFile(string sourcePath, string destinationPath, bool overwrite);

		void CopyFolder(string sourcePath, string destinationPath, bool overwrite);

		/// <summary>
		/// Same as the three-argument copy, but also takes a callback receiving a long and an int.
		/// </summary>
		void CopyFolder(string sourcePath, string destinationPath, bool overwrite, Action<long, int> copyAction);

		void CreateFolder(string path);

		void DeleteFile(string path, bool sendToRecycleBin);

		/// <summary>
		/// The behaviour is selected by a DeleteFolderOption value; TryDeleteFolder below returns a
		/// bool instead.
		/// </summary>
		void DeleteFolder(string path, DeleteFolderOption option);

		bool TryDeleteFolder(string path);

		bool FileExists(string path);

		bool FileSystemEntryExists(string path);

		bool FolderExists(string path);

		bool IsSubfolderOrEqual(string parentPath, string childPath);
		
		bool CanSetDiscretionaryAccessControlList(string path);

		/// <summary>
		/// Takes only a length, so callers compute the path length themselves.
		/// </summary>
		bool DoesShellPathLengthExceedLimit(int pathLength);

		bool IsNetworkPath(string path);

		FileInfo GetFileInfo(string path);

		string GetFileSystemEntryName(string path);

		string NormalizePath(string path);

		IEnumerable<FileSystemEntryInfo> GetFolderEntires(string path);

		/// <summary>
		/// searchPattern defaults to null; how null is handled is left to each implementation.
		/// </summary>
		IEnumerable<string> GetFolderFilePaths(string path, string searchPattern = null);

		FolderInfo GetFolderInfo(string path);

		ExtendedFolderInfo GetExtendedFolderInfo(string path);

		string GetParentFolderPath(string path);

		IEnumerable<FolderInfo> GetSubFolders(string path);

		void MoveFile(string sourcePath, string destinationPath, bool overwrite);

		void MoveFolder(string sourcePath, string destinationPath);

        /// <summary>
        /// Marked Obsolete, so callers of this overwrite overload get a build warning; the
        /// two-argument MoveFolder has no overwrite flag.
        /// </summary>
        [Obsolete]
		void MoveFolder(string sourcePath, string destinationPath, bool overwrite);

		Stream OpenFile(string path, FileMode mode);

		Stream OpenFile(string path, FileMode mode, FileAccess access);

		Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share);

		void RenameFile(string path, string newName);

		void RenameFolder(string path, string newName);

		void SetFileAttributes(string path, FileAttributes attributes);

		void UnlockFile(string path);

		void SetFolderAttributes(string path, FileAttributes attributes);

		void SetFileLastModifiedDate(string path, DateTime lastModifiedDate);

		void CopyDiscretionaryAccessControlListFromParentFolder(string path);

		void SetDirectorySecurity(string path, DirectorySecurity security);

		void TouchFile(string path);

		void LockFolder(string path);

		void UnlockFolder(string path);

		/// <summary>
		/// This overload adds a search pattern and a SearchOption, so SearchOption.AllDirectories
		/// can reach into subfolders.
		/// </summary>
		IEnumerable<FileSystemEntryInfo> GetFolderEntires(string path, string searchPattern, SearchOption searchOption);

		DriveInfo GetDriveInfo(string path);

		string GetTempPath();

		bool IsFolderEmpty(string folderPath);
    }
}
