/*
 * Writes a text listing of every file and folder under folderPath, recursively, to fileName in the
 * report folder. Each line shows the size (blank for folders), the last write time in UTC, the
 * path relative to folderPath and the attributes. An error on a single entry is written into that
 * entry's line. A failure to enumerate the folder or open the output is logged, and the listing
 * stops there.
 */
using System;
using System.IO;
using NLog;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Diagnostics.Impl
{
	class FileListingDiagnosticProvider : IDiagnosticProvider
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private readonly string fileName;
		private readonly string folderPath;

		public FileListingDiagnosticProvider(string folderPath, string fileName)
		{
			Guard.NotNullOrEmpty(folderPath, "folderPath");
			Guard.NotNullOrEmpty(fileName, "fileName");

			this.folderPath = folderPath;
			this.fileName = fileName;
		}

		public void CreateDiagnosticFiles(string reportFolder)
		{
			Guard.NotNullOrEmpty(reportFolder, "reportFolder");

			try
			{
				Logger.Debug("Collecting folder listing for '{0}'", Path.GetFullPath(folderPath));
				string[] filePaths = Directory.GetFileSystemEntries(folderPath, "*", SearchOption.AllDirectories);
				using (var writer = new StreamWriter(Path.Combine(reportFolder, fileName)))
				{
					writer.WriteLine("Folder listing for '{0}'", folderPath);
					foreach (string filePath in filePaths)
					{
						string attribs = String.Empty;
						// Cuts off the base path plus one separator: with folderPath C:\Data, the
						// entry C:\Data\a\b.txt becomes a\b.txt.
						string filePathWithoutBase = filePath.Substring(folderPath.Length + 1);
						try
						{
							long? fileSize = null;
							DateTime lastChangedUtc;

							if (File.Exists(filePath))
							{
								var fileInfo = new FileInfo(filePath);
								fileSize = fileInfo.Length;
								lastChangedUtc = fileInfo.LastWriteTimeUtc;
								attribs = fileInfo.Attributes.ToString();
							}
							else
							{
								var directoryInfo = new DirectoryInfo(filePath);
								lastChangedUtc = directoryInfo.LastWriteTimeUtc;
								attribs = directoryInfo.Attributes.ToString();
							}

							// The size is right-aligned in 15 columns with thousands separators;
							// the null size of a folder prints as blanks.
							writer.Write("{0,15:N0} | {1,-23} |  ", fileSize, lastChangedUtc);
						}
						catch (Exception ex)
						{
							writer.Write("Error: {0}", ex);
						}

						writer.WriteLine("{0}\t\t({1})", filePathWithoutBase, attribs);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Failed to collect directory listing for '{0}'.", folderPath);
			}
		}
	}
}
