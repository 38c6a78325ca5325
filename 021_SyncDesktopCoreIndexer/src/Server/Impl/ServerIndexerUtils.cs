/*
 * Converts server-side entry descriptions into the client's own metadata and entry-type values.
 * ConvertMetadata picks a case by the entry's runtime type, and ConvertEntryType maps the server's
 * type enum one-to-one.
 */
#region Using Directives

using System;

using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.TypeSwitch;
using Sync.Desktop.Core.Items;

#endregion

namespace Sync.Desktop.Core.Indexer.Server.Impl
{
	public class ServerIndexerUtils
	{
		public static FileSystemEntryMetadata ConvertMetadata(ServerFileSystemEntryInfo entry)
		{
			// Both cases set the creation time to DateTimes.MinValueUtc; only files carry
			// modification date, size, hash and version number.
			return Switch<FileSystemEntryMetadata>.OnType(entry)
				.Case((ServerFileInfo fileInfo) =>
					(FileSystemEntryMetadata) new FileMetadata(DateTimes.MinValueUtc, fileInfo.LastModifiedDate,
						fileInfo.Size, fileInfo.Hash, fileInfo.VersionNumber, tags: fileInfo.Tags))
				.Case((ServerFolderInfo folderInfo) =>
					(FileSystemEntryMetadata) new FolderMetadata(DateTimes.MinValueUtc, tags: entry.Tags))
				.Result;
		}

		public static FileSystemEntryType ConvertEntryType(ServerFileSystemEntryType entryType)
		{
			switch (entryType)
			{
				case ServerFileSystemEntryType.File:
					return FileSystemEntryType.File;

				case ServerFileSystemEntryType.Folder:
					return FileSystemEntryType.Folder;

				default:
					// Any value besides File or Folder throws, such as an integer cast to the
					// enum.
					throw new ArgumentOutOfRangeException("entryType");
			}
		}
	}
}
