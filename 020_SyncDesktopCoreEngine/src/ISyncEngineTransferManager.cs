/*
 * Declares the file transfer contract used by the engine. Each transfer takes a FileDto, separate
 * interruption and cancellation tokens, and a callback that receives TransferState progress.
 * Download state can be read per file ID or followed through an event.
 */
using System;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Engine.Impl.Tasks;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;
using NLog;
using System.Threading;
using System.ServiceModel;
using Sync.Server.WebServices.StorageService.Client;

namespace Sync.Desktop.Core.Engine
{
  public interface ISyncEngineTransferManager
  {
      event EventHandler<DownloadFileStateChangedEventArgs> DownloadFileStateChanged;

      /// <summary>
      /// The result is nullable, so callers must handle a file that has no download state.
      /// </summary>
      DownloadFileState? GetDownloadFileState(Guid fileId);

      void DownloadFile(
          FileDto fileDto,
          CancellationToken interruptionToken,
          CancellationToken cancellationToken,
          Action<TransferState> progressCallback);

      void UploadFile(
          FileDto fileDto,
          CancellationToken interruptionToken,
          CancellationToken cancellationToken,
          Action<TransferState> progressCallback);
  }
}
