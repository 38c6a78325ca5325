/*
 * Keeps a marker file, AppUpdating.lock in the updates folder, while an update runs.
 * SetRunningUpdateInfo writes five lines: a format number, the UTC deadline as invariant text, the
 * file path and arguments of the process to start afterwards, and the deadline in ticks.
 * GetRunningUpdateInfo reads this back and reports whether the deadline has passed.
 * RemoveRunningUpdateInfo deletes the file. Every method builds the same path from the application
 * info provider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NLog;
using Sync.Common.Contracts;

namespace Sync.Desktop.Updater.Common.Impl {
    public class RunningUpdateManager : IRunningUpdateManager {
        private readonly IApplicationInfoProvider applicationInfoProvider;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public RunningUpdateManager(IApplicationInfoProvider applicationInfoProvider) {
            Guard.NotNull(applicationInfoProvider, "applicationInfoProvider");

            this.applicationInfoProvider = applicationInfoProvider;
        }

        /// <summary>
        /// Returns null when no marker exists or it cannot be read.
        /// </summary>
        public RunningUpdateInfo GetRunningUpdateInfo() {
            var markerFilePath = GetMarkerFilePath();

            if (!File.Exists(markerFilePath)) {
                return null;
            }

            // If the file or its folder vanishes after the existence check, null is returned
            // without logging. Any other failure, such as fewer than four lines or an unparsable
            // date, is logged and also gives null.
            try {
                var lines = File.ReadAllLines(markerFilePath);

                Logger.Debug("Read file. Contents:'{0}'.", string.Join("|", lines));

                var version = lines[0];

                var updateInfo = new RunningUpdateInfo();

                // The deadline is parsed with the same invariant culture used to write it. Written
                // and read values are both UTC-based, so the comparison is consistent. Example:
                // Set at 10:00 UTC with 30 minutes writes 10:30; a read at 10:45 reports
                // HasTimedOut true.
                var updateMaxEndTimestamp = DateTime.Parse(lines[1], CultureInfo.InvariantCulture);
                var nowTimestamp = DateTime.UtcNow;

                updateInfo.HasTimedOut = nowTimestamp > updateMaxEndTimestamp;
                updateInfo.ProcessToStartOnSuccessfullUpdate = new ProcessStartParameters(lines[2], lines[3]);

                return updateInfo;
            }
            catch (FileNotFoundException) {
            }
            catch (DirectoryNotFoundException) {
            }
            catch (Exception ex) {
                Logger.Error(ex, "Failed to read update marker file");
            }

            return null;
        }

        public void SetRunningUpdateInfo(ProcessStartParameters processToStartOnSuccessfullUpdate, TimeSpan maximumUpdateDuration) {
            Guard.NotNull(processToStartOnSuccessfullUpdate, "processToStartOnSuccessfullUpdate");

            // The deadline is UTC now plus the allowed duration. Its invariant text form keeps
            // whole seconds only.
            var updateMaxEndTimestamp = DateTime.UtcNow.Add(maximumUpdateDuration);

            var lines = new List<string>();
            lines.Add("2");
            lines.Add(updateMaxEndTimestamp.ToString(CultureInfo.InvariantCulture));
            lines.Add(processToStartOnSuccessfullUpdate.FilePath);
            lines.Add(processToStartOnSuccessfullUpdate.Arguments);
            // The fifth line repeats the deadline as a raw tick count, free of culture formatting.
            lines.Add(updateMaxEndTimestamp.Ticks.ToString());

            var markerFilePath = GetMarkerFilePath();
            var markerFolderPath = Path.GetDirectoryName(markerFilePath);

            // File.Open cannot create missing folders, so the folder is created first.
            if (!Directory.Exists(markerFolderPath)) {
                Directory.CreateDirectory(markerFolderPath);
            }

            // FileMode.Create replaces any earlier marker. FileShare.None keeps other readers out
            // until the writer is closed.
            using (var stream = File.Open(markerFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            using (var streamWriter = new StreamWriter(stream)) {
                foreach (var line in lines) {
                    streamWriter.WriteLine(line);
                }
            }

            Logger.Debug("Running update info file saved. Contents: '{0}'.", String.Join("|", lines));
        }

        public void RemoveRunningUpdateInfo() {
            Logger.Debug("Removing running update info file");

            var markerFilePath = GetMarkerFilePath();

            // Removing is a no-op when no marker exists.
            if (File.Exists(markerFilePath)) {
                File.Delete(markerFilePath);
            }
        }

        private string GetMarkerFilePath() {
            // GetFullPath makes the path absolute even if the updates folder path is relative.
            return Path.GetFullPath(Path.Combine(applicationInfoProvider.GetUpdatesFolderPath(), "AppUpdating.lock"));
        }
    }
}
