/*
 * Copies files whose names end in any of the given extensions from folderPath and its subfolders
 * into nameInReportFolder under the report folder, keeping their relative paths. Missing
 * destination folders are created parent first, and existing copies are overwritten. The first
 * failure is logged and stops all remaining copies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Diagnostics.Impl
{
	class FolderFilesDiagnosticProvider : IDiagnosticProvider
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private readonly IEnumerable<string> fileExtensions;
		private readonly string folderPath;
		private readonly string nameInReportFolder;

		public FolderFilesDiagnosticProvider(string folderPath, IEnumerable<string> fileExtensions,
			string nameInReportFolder)
		{
			Guard.NotNullOrEmpty(folderPath, "folderPath");
			Guard.NotNull(fileExtensions, "fileExtensions");
			Guard.NotNullOrEmpty(nameInReportFolder, "nameInReportFolder");

			this.folderPath = folderPath;
			this.nameInReportFolder = nameInReportFolder;
			this.fileExtensions = fileExtensions;
		}

		public void CreateDiagnosticFiles(string reportFolder)
		{
			Guard.NotNullOrEmpty(reportFolder, "reportFolder");

			try
			{
				Logger.Info("Collecting log files from '{0}' to '{1}'", folderPath, reportFolder);
				// Each extension becomes a pattern such as *.log. A file that matches two
				// extensions is listed, and copied, once per match.
				foreach (string filePath in fileExtensions.SelectMany(
					fileExtension => Directory.GetFiles(folderPath, "*" + fileExtension, SearchOption.AllDirectories),
					(fileExtension, fileInfo) => fileInfo))
				{
					string destinationFilePath = Path.Combine(reportFolder, nameInReportFolder,
						filePath.Substring(folderPath.Length + 1));

					string directoryToCreate = Path.GetDirectoryName(destinationFilePath);

					// Walks up from the destination folder to the first ancestor that exists, then
					// pops the stack so parents are created before their children.
					var directoryStack = new Stack<string>();
					while (directoryToCreate != null && !Directory.Exists(directoryToCreate))
					{
						directoryStack.Push(directoryToCreate);
						directoryToCreate = Path.GetDirectoryName(directoryToCreate);
					}

					while (directoryStack.Count > 0)
					{
						Directory.CreateDirectory(directoryStack.Pop());
					}

					File.Copy(filePath, destinationFilePath, true);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Failed to collect log files from '{0}'.", folderPath);
			}
		}
	}
}
