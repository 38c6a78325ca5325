/*
 * Stores, reads and clears the record of an update in progress: its deadline and the process to
 * start once it succeeds.
 */
using System;

namespace Sync.Desktop.Updater.Common {
    public interface IRunningUpdateManager {
        RunningUpdateInfo GetRunningUpdateInfo();
        void SetRunningUpdateInfo(ProcessStartParameters processToStartOnSuccessfullUpdate, TimeSpan maximumUpdateDuration);
        void RemoveRunningUpdateInfo();
    }
}
