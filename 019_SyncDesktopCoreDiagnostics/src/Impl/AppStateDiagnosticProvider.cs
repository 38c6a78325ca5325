/*
 * Writes an application state snapshot into a single BZip2-compressed zip in the report folder.
 * The first entry, named after fileName, holds a header with the local and UTC time. After it,
 * every registered IDiagnosticStateProvider gets its own entry, written through one StreamWriter
 * layered over the zip stream. Any failure is logged and swallowed, so a faulty state provider
 * does not abort the report build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using NLog;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Diagnostics.Impl
{
	class AppStateDiagnosticProvider : IDiagnosticProvider
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private readonly string fileName;
		private readonly IEnumerable<IDiagnosticStateProvider> stateProviders;

		public AppStateDiagnosticProvider(IEnumerable<IDiagnosticStateProvider> stateProviders, string fileName = "AppState.txt")
		{
			Guard.NotNull(stateProviders, "stateProviders");
			Guard.NotNullOrEmpty(fileName, "fileName");

			this.stateProviders = stateProviders;
			this.fileName = fileName;
		}

		public void CreateDiagnosticFiles(string reportFolder)
		{
			Guard.NotNullOrEmpty(reportFolder, "reportFolder");

			try
			{
				var path = Path.Combine(reportFolder, fileName + ".zip");

				Logger.Info("Collecting application state to '{0}'", path);

				// Write current state in common case
				var commonState = string.Format("Application state  {0} ({1} UTC) {2}",
					DateTime.Now, DateTime.UtcNow, Environment.NewLine);

				using (var fileStream = File.Create(path))
				using (var zipStream = new ZipOutputStream(fileStream))
				{
					zipStream.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
					zipStream.CompressionMethod = CompressionMethod.BZip2;
					zipStream.EnableZip64 = Zip64Option.AsNecessary;

					using (TextWriter writer = new StreamWriter(zipStream))
					{
						// Each Flush matters: the StreamWriter buffers text, and any text not yet
						// flushed would land in whatever entry PutNextEntry opens next.
						zipStream.PutNextEntry(fileName);
						writer.Write(commonState);
						writer.Flush();

						if (stateProviders == null)
						{
							writer.WriteLine("No state providers registered");
						}
						else
						{
							foreach (IDiagnosticStateProvider stateProvider in stateProviders)
							{
								Logger.Info("Getting '{0}' state", stateProvider.GetType().Name);

								// The entry name puts the provider's full type name between the
								// file's base name and its extension; with the default fileName
								// and a type Ns.Foo this gives AppState-Ns.Foo.txt.
								zipStream.PutNextEntry(Path.GetFileNameWithoutExtension(fileName)
							+ "-" + stateProvider.GetType().FullName + Path.GetExtension(fileName));

								writer.WriteLine(stateProvider.GetType().Name + " state:");
								stateProvider.CreateStateReport(writer);
								writer.WriteLine();
								writer.Flush();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Failed to collect application state");
			}
		}
	}
}
