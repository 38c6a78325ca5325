/*
 * Exports the 1000 most recently written entries of the Windows Application and System event logs
 * into Win-Application.log and Win-System.log. Each entry is copied into an anonymous object of
 * plain fields before it is handed to TextSerializer. A failure on one log is logged as a warning,
 * so the other log is still exported.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils;

namespace Sync.Desktop.Core.Diagnostics.Impl
{
	public class WindowsEventLogDiagnosticProvider : IDiagnosticProvider
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private const int LogEntriesToExport = 1000;

		public void CreateDiagnosticFiles(string reportFolder)
		{
			Guard.NotNullOrEmpty(reportFolder, "reportFolder");

			Logger.Info("Exporting windows event logs. Local time: {0}. UTC time: {1}", DateTime.Now, DateTime.UtcNow);

			ExportLog("Application", Path.Combine(reportFolder, "Win-Application.log"));
			ExportLog("System", Path.Combine(reportFolder, "Win-System.log"));
		}

		private static void ExportLog(string logName, string fileName)
		{
			try
			{
				Logger.Debug("Opening log {0}", logName);
				using (var log = new EventLog(logName))
				{

				// Create serializable clone of entry
				var data = log.Entries
					.Cast<EventLogEntry>()
					.OrderByDescending(e => e.TimeWritten)
					.Take(LogEntriesToExport)
					.Select(e => new
						{
							e.Category,
							e.CategoryNumber,
							e.EntryType,
							e.Index,
							e.InstanceId,
							e.Message,
							e.Source,
							e.TimeGenerated,
							e.TimeWritten,
							e.UserName
						})
					.ToArray();

				Logger.Debug("Saving log entries from {0}", logName);
				using (var writer = new StreamWriter(fileName))
				{
					TextSerializer.SerializeTo(writer, data);
				}
				}
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, "Failed to export log '{0}'.", logName);
			}
		}
	}
}
