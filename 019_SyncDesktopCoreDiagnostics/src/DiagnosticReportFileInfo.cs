/*
 * Immutable result of a report build: the archive's full path, the five-digit ID chosen for it and
 * its size in bytes. An empty path or ID is rejected by the constructor.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Diagnostics
{
	public class DiagnosticReportFileInfo
	{
		public DiagnosticReportFileInfo(string fullPath, string id, long size)
		{
			Guard.NotNullOrEmpty(fullPath, "fullPath");
			Guard.NotNullOrEmpty(id, "id");
			FullPath = fullPath;
			ID = id;
			Size = size;
		}

		public string FullPath { get; private set; }

		public string ID { get; private set; }

		public long Size { get; private set; }

		public override string ToString()
		{
			return String.Format("FullPath: {0}, ID: {1}, Size: {2:N0}", FullPath, ID, Size);
		}
	}
}
