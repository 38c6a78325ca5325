/*
 * Holds a folder's base details plus a size and counts of files and subfolders that the caller
 * supplies. Nothing here computes those figures, and none of them can change after construction.
 */
using System;
using System.IO;

namespace Sync.Desktop.Core.Common.IO
{
	public class ExtendedFolderInfo : FolderInfo
	{
		public ExtendedFolderInfo(
			string path,
			DateTime creationDate,
			DateTime lastModifiedDate,
			FileAttributes attributes,
			string alternateName,
			long size,
			int numberOfFiles,
			int numberOfSubfolders)
			: base(path, creationDate, lastModifiedDate, attributes, alternateName)
		{
			Size = size;
			NumberOfFiles = numberOfFiles;
			NumberOfSubFolders = numberOfSubfolders;
		}

		public long Size { get; private set; }

		public int NumberOfFiles { get; private set; }

		public int NumberOfSubFolders { get; private set; }

		/// <summary>
		/// True only when all three figures are zero. A folder holding one empty file has Size 0
		/// but NumberOfFiles 1, so it is not empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return this.Size == 0 && this.NumberOfFiles == 0 && this.NumberOfSubFolders == 0;
			}
		}
	}
}
