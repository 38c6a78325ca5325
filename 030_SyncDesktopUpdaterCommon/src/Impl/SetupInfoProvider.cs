/*
 * Limits a setup run to a fixed 30 minutes.
 */
using System;

namespace Sync.Desktop.Updater.Common.Impl {
    public class SetupInfoProvider : ISetupInfoProvider {
        public TimeSpan MaxSetupRunningTime {
            get { return TimeSpan.FromMinutes(30); }
        }
    }
}
