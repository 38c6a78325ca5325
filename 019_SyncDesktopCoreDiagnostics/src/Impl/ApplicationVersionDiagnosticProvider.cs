/*
 * Writes the version of the assembly containing this class into AppVersion.txt inside the given
 * report folder, as one diagnostic provider.
 */
using System;
using System.IO;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Diagnostics.Impl
{
	class ApplicationVersionDiagnosticProvider : IDiagnosticProvider
	{
		public void CreateDiagnosticFiles(string reportFolder)
		{
			Guard.NotNullOrEmpty(reportFolder, "reportFolder");

			Version appVersion = typeof (ApplicationVersionDiagnosticProvider).Assembly.GetName().Version;
			// Overwrites any AppVersion.txt already in the folder.
			File.WriteAllText(
				Path.Combine(reportFolder, "AppVersion.txt"),
				appVersion.ToString());
		}
	}
}
