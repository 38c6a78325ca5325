/*
 * Upload-only contract whose UploadFile signature matches the transfer manager's, so one method
 * can implement both interfaces.
 */
using System;
using System.Threading;
using Sync.Desktop.Core.Engine.Impl.Spooling;
using Sync.Desktop.Core.Engine.Impl.Tasks;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Engine
{
    public interface ISyncEngineUploadManager
    {
        void UploadFile(
           FileDto fileDto,
            CancellationToken interruptionToken,
            CancellationToken cancellationToken,
            Action<TransferState> progressCallback);
    }
}
