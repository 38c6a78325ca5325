using System;

namespace Sync.Desktop.Updater.Common {
    /// <summary>
    /// Gives the longest time a setup run may take.
    /// </summary>
    public interface ISetupInfoProvider {
        TimeSpan MaxSetupRunningTime { get; }
    }
}
