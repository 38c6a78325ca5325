/*
 * Holds a file's path, dates, alternate name, size, read-only flag and attributes. The constructor
 * rejects a negative size through Guard, so Size is never below zero.
 */
using System;
using System.IO;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.IO
{
	public class FileInfo : FileSystemEntryInfo
	{
		public FileInfo(string path, DateTime creationDate, DateTime lastModifiedDate, long size, bool isReadOnly, FileAttributes attributes, string alternateName)
			: base(path, creationDate, lastModifiedDate, alternateName)
		{
			Guard.Requires(size >= 0, "size");

			Size = size;
			IsReadOnly = isReadOnly;
			Attributes = attributes;
		}

		/// <summary>
		/// Unlike Size and IsReadOnly, Attributes can still be changed after construction.
		/// </summary>
		public FileAttributes Attributes { get; set; }

		public bool IsReadOnly { get; private set; }

		public long Size { get; private set; }
	}
}
