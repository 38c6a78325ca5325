/*
 * Tracks an in-progress spool file transfer and saves its crypto transform state through the spool
 * manager at most once every 15 seconds. Each save writes the state captured at the previous
 * interval, and the newest state is held back until the next one.
 */
using System;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Engine.Impl.Spooling;
using Sync.Desktop.Core.Engine.Impl.Tasks;

namespace Sync.Desktop.Core.Engine
{
    public sealed class SpoolTransfer
    {
        private static readonly TimeSpan SpoolInfoUpdateRateInterval = TimeSpan.FromSeconds(15);
        private readonly ISpoolManager spoolManager;
        private readonly SpoolFileInfo spoolFileInfo;
        private readonly ITimeService timeService;
        private TimeSpan lastUpdateTime;
        /// <summary>
        /// Null until the first interval passes, so the first accepted update has nothing to save
        /// and only records its state.
        /// </summary>
        private TransferState? lastUpdateFileTransferState;

        public SpoolTransfer(
            ITimeService timeService,
            ISpoolManager spoolManager,
            SpoolFileInfo spoolFileInfo)
        {
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(spoolManager, "spoolManager");
            Guard.NotNull(spoolFileInfo, "spoolFileInfo");

            this.timeService = timeService;
            this.spoolManager = spoolManager;
            this.spoolFileInfo = spoolFileInfo;
        }

        public SpoolFileInfo SpoolFileInfo
        {
            get
            {
                return spoolFileInfo;
            }
        }

        public LocalPath SpoolFilePath
        {
            get
            {
                return spoolFileInfo.Path;
            }
        }

        public void UpdateTransferState(TransferState transferState)
        {
            TimeSpan currentTime = timeService.GetCurrentTime();
            
            // lastUpdateTime starts at TimeSpan.Zero, so the first update is accepted once the
            // clock reads at least 15 s. Calls made between intervals are ignored. With accepted
            // calls at 20 s (state A) and 36 s (state B), the call at 36 s saves A's crypto state
            // and keeps B for the next save.
            if (currentTime - lastUpdateTime >= SpoolInfoUpdateRateInterval)
            {
                if (lastUpdateFileTransferState.HasValue)
                {
                    spoolManager.UpdateSpoolFileCryptoState(spoolFileInfo.FileID, lastUpdateFileTransferState.Value.CryptoTransformState);
                }

                lastUpdateFileTransferState = transferState;
                lastUpdateTime = currentTime;
            }    
        }
    }
}
