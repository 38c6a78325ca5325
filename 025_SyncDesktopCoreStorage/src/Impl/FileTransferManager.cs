/*
 * Moves files between local paths and the storage service, either synchronously on the caller's
 * thread or as tasks queued on the task scheduler. Each transfer opens the local file and wraps it
 * in a throttled stream from the upload or download group, whose limits are reloaded from the
 * client configuration at start and on every local configuration update. It then calls the storage
 * client's plain or resume method, depending on whether a saved crypto state is supplied.
 * Per-block callbacks feed a speed tracker and forward progress. Begin* transfers are tracked in
 * transfersByID, whose entries the progress and completion handlers replace under one lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using NLog;
using Sync.Common.Entities.Events.FileSpace;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.Counters;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Common.Utils.IO;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Threading;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Configuration;
using Sync.Server.WebServices.StorageService.Client.Common;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices;

namespace Sync.Desktop.Core.Storage.Impl
{
  public class FileTransferManager : StorageBase, IFileTransferManager, IInternalStorageEventSource
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public FileTransferManager(
      IConfigurationManager configurationManager, 
      IStorageServiceClient storageServiceClient, 
      ITaskScheduler taskScheduler, 
      IFileSystem fileSystem) 
      : base(configurationManager, storageServiceClient)
    {
      Guard.NotNull(taskScheduler, "taskScheduler");
      Guard.NotNull(fileSystem, "fileSystem");

      this.taskScheduler = taskScheduler;
      this.fileSystem = fileSystem;
    }

    /// <summary>
    ///   Gets the performance counters.
    /// </summary>
    /// <value>The performance counters.</value>
    public FileTransferPerformanceCounters PerformanceCounters
    {
      get { return performanceCounters; }
    }

    /// <summary>
    /// Runs on the calling thread with a fresh ID that is never put in transfersByID, so
    /// FindFileTransfer cannot see this transfer.
    /// </summary>
    public void UploadFile(FileUploadParameters parameters, CancellationToken cancellationToken, EventHandler<EncryptedFileTransferProgressEventArgs> progressCallback)
    {
      Guard.NotNull(parameters, "parameters");

      UploadFile(Guid.NewGuid(), parameters, cancellationToken, progressCallback);
    }

    /// <summary>
    /// Each block reports its crypto state to updateSpoolCallback as a string, the same form that
    /// CryptoTransfromCurrentState carries into the resume branch.
    /// </summary>
    public void DownloadFile(FileDownloadParameters parameters, CancellationToken cancellationToken, EventHandler<EncryptedFileTransferProgressEventArgs> updateSpoolCallback)
    {
      Guard.NotNull(parameters, "parameters");

      var transferID = Guid.NewGuid();

      DownloadFile(transferID, parameters, cancellationToken, updateSpoolCallback);
    }

    public FileTransferInfo BeginUploadFile(FileUploadParameters parameters, CancellationToken cancellationToken, EventHandler<FileTransferProgressEventArgs> progressCallback)
    {
      Guard.NotNull(parameters, "parameters");

      // The task gets a combined delegate: OnFileTransferProgressChanged runs first to update the
      // registry, then the caller's handler; combining with a null progressCallback leaves only
      // the registry handler.
      return BeginFileTransfer(new UploadFileTask(Guid.NewGuid(), parameters, this, cancellationToken, OnFileTransferProgressChanged + progressCallback));
    }

    public FileTransferInfo BeginDownloadFile(FileDownloadParameters parameters, CancellationToken cancellationToken, EventHandler<FileTransferProgressEventArgs> progressCallback)
    {
      Guard.NotNull(parameters, "parameters");

      return BeginFileTransfer(new DownloadFileTask(Guid.NewGuid(), parameters, this, cancellationToken, OnFileTransferProgressChanged + progressCallback));
    }

    public FileTransferInfo FindFileTransfer(Guid transferID)
    {
      // The dictionary doubles as the lock for every read and write, because progress and
      // completion handlers run on scheduler threads; an unknown ID yields null.
      lock (transfersByID)
        return transfersByID.GetValueOrDefault(transferID);
    }

    public FileTransferInfo FindFileTransfer(Func<FileTransferInfo, bool> predicate)
    {
      Guard.NotNull(predicate, "predicate");

      // The predicate runs while the lock is held, so a slow predicate delays progress and
      // completion updates; with several matches, which one is returned follows dictionary
      // enumeration order.
      lock (transfersByID)
        return transfersByID.Values.FirstOrDefault(predicate);
    }

    protected IFileCryptoTransform CryptoFileTransform { get; set; }

    protected override void DoStart()
    {
      // Subscribing before the first reload means a configuration change that lands in between is
      // still applied, since the reload reads the current configuration.
      ConfigurationManager.LocalConfigurationUpdated += ConfigurationManagerOnLocalConfigurationUpdated;
      ReloadSpeedLimitsFromConfiguration();
    }

    protected override void DoStop()
    {
      ConfigurationManager.LocalConfigurationUpdated -= ConfigurationManagerOnLocalConfigurationUpdated;
      // Only scheduled Begin* transfers belong to this group; synchronous UploadFile and
      // DownloadFile calls are not scheduler tasks and keep running.
      taskScheduler.StopTasksByGroup(DefaultTaskGroupID);
    }

    private void ConfigurationManagerOnLocalConfigurationUpdated(object sender, EventArgs eventArgs)
    {
      ReloadSpeedLimitsFromConfiguration();
    }

    /// <summary>
    /// Limits are in bits per second, as the log message states; they are stored on the stream
    /// groups, not on individual transfers.
    /// </summary>
    private void ReloadSpeedLimitsFromConfiguration()
    {
      var clientConfiguration = ConfigurationManager.CurrentConfiguration.Client;

      Logger.Debug("Configuring speed limits. Upload: {0} bps, Download: {1} bps", clientConfiguration.SpeedLimits.UploadLimit, clientConfiguration.SpeedLimits.DownloadLimit);
      uploadStreams.SpeedLimit = clientConfiguration.SpeedLimits.UploadLimit;
      downloadStreams.SpeedLimit = clientConfiguration.SpeedLimits.DownloadLimit;
    }

    public const int FirstFilePartSize = 1024;

    private void UploadFile(Guid transferID, FileUploadParameters parameters, CancellationToken cancellationToken, EventHandler<EncryptedFileTransferProgressEventArgs> progressCallback)
    {
      // Checking first means an already cancelled request never opens the local file or takes the
      // delete-on-error path.
      cancellationToken.ThrowIfCancellationRequested();

      try
      {
        // FileMode.Open throws when the file is missing. FileShare.Delete lets other code delete
        // or rename the file while it is being read.
        using (var stream = fileSystem.OpenFile(parameters.LocalPath, FileMode.Open, FileAccess.ReadWrite, FileShare.Delete))
        using (var throttledStream = uploadStreams.CreateThrottledStream(stream))
          UploadFile(transferID, parameters, cancellationToken, progressCallback, throttledStream);
      }
      catch
      {
        // Any failure, including cancellation, lands here after both using blocks have closed the
        // stream, so the delete does not collide with this handle; throw keeps the original
        // exception and stack.
        if (parameters.DeleteLocalFileOnError)
          TryDeleteLocalFile(parameters.LocalPath);

        throw;
      }
    }

    private void UploadFile(Guid transferID, FileUploadParameters parameters, CancellationToken cancellationToken, EventHandler<EncryptedFileTransferProgressEventArgs> progressCallback, Stream stream)
    {
      var serverFileInfo = new ServerFileInfo(
        parameters.ServerPath,
        false,
        parameters.LastModifiedDate,
        parameters.Size,
        parameters.Hash);

      ServerResponse<FileUploadResult> response;
      // An empty file gets no speed tracker or progress callback, ignores any resume state and
      // uses CancellationToken.None, so once started it cannot be cancelled.
      if (parameters.Size == 0)
      {
        response = StorageServiceClient.UploadFile(
          serverFileInfo, 
          stream,
          FileHash.GetString(parameters.LastSyncHash),
          null,
          CancellationToken.None);
      }
      else
      {
        // A second check just before the timed transfer, so cancellation after opening the file
        // stops the upload before any data is sent.
        cancellationToken.ThrowIfCancellationRequested();

        using (var speedTracker = new TransferSpeedTracker(performanceCounters.UploadSpeed, parameters.Size))
        {
          // With no saved state, the upload starts fresh and sends LastSyncHash; otherwise it
          // resumes from the saved state, and no LastSyncHash is sent.
          if (string.IsNullOrEmpty(parameters.CryptoTransfromCurrentState))
          {
            response = StorageServiceClient.UploadFile(
              serverFileInfo, 
              stream,
              FileHash.GetString(parameters.LastSyncHash),
              (o, e) => OnFilePartUploaded(o, e, transferID, speedTracker, progressCallback),
              cancellationToken);
          }
          else
          {
            response = StorageServiceClient.ResumeUploadFile(
              serverFileInfo, 
              stream, 
              parameters.CryptoTransfromCurrentState,
              (o, e) => OnFilePartUploaded(o, e, transferID, speedTracker, progressCallback),
              cancellationToken);
          }

          // Reached only when the upload returns normally; on an exception the tracker is still
          // disposed by the using block.
          speedTracker.OnOperationCompleted();
        }
      }

      // Announces the upload as an Updated event at the revision the server returned, adding the
      // server's version number to the file info. This runs while the local file is still open,
      // because the caller's using blocks have not yet closed it.
      RaiseInternalStorageEvent(
        new FileEvent(
          parameters.ServerPath, 
          response.Revision.Value, 
          ServerEventAction.Updated, 
          new ServerFileInfo(parameters.ServerPath, 
          false, 
          parameters.LastModifiedDate, 
          parameters.Size, 
          parameters.Hash,
          response.Data.VersionNumber)),
        parameters.ServerFileSpacePath);
    }

    private void DownloadFile(Guid transferID, FileDownloadParameters parameters, CancellationToken cancellationToken, EventHandler<EncryptedFileTransferProgressEventArgs> updateSpoolCallback)
    {
      cancellationToken.ThrowIfCancellationRequested();

      try
      {
        // OpenOrCreate creates a missing file and does not truncate an existing one, so the resume
        // branch can write into a partially downloaded file. On error, the delete can remove a
        // file this call just created.
        using (var stream = fileSystem.OpenFile(parameters.LocalPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Delete))
        using (var throttledStream = downloadStreams.CreateThrottledStream(stream))
          DownloadFile(transferID, parameters, cancellationToken, updateSpoolCallback, throttledStream);
      }
      catch
      {
        if (parameters.DeleteLocalFileOnError)
          TryDeleteLocalFile(parameters.LocalPath);

        throw;
      }
    }

    private void DownloadFile(Guid transferID, FileDownloadParameters parameters, CancellationToken cancellationToken, EventHandler<EncryptedFileTransferProgressEventArgs> updateSpoolCallback, Stream stream)
    {
      // Downloads have no zero-size branch, so the tracker and per-block callbacks are always set
      // up, even when Size is 0.
      using (var speedTracker = new TransferSpeedTracker(performanceCounters.DownloadSpeed, parameters.Size))
      {
        if (string.IsNullOrEmpty(parameters.CryptoTransfromCurrentState))
        {
          // Passes parameters.Hash as a string, where the upload path passes LastSyncHash instead.
          StorageServiceClient.DownloadFile(
            parameters.ServerPath,
            stream,
            FileHash.GetString(parameters.Hash),
            (o, e) => OnFilePartDownloaded(o, e, transferID, speedTracker, updateSpoolCallback),
            cancellationToken);
        }
        else
        {
          StorageServiceClient.ResumeDownloadFile(
            parameters.ServerPath,
            stream,
            FileHash.GetString(parameters.Hash),
            parameters.CryptoTransfromCurrentState,
            (o, e) => OnFilePartDownloaded(o, e, transferID, speedTracker, updateSpoolCallback),
            cancellationToken);
        }

        speedTracker.OnOperationCompleted();
      }
    }

    /// <summary>
    /// The tracker counts the bytes in each block. A null callback is allowed and only skips the
    /// forwarded progress, which carries the crypto state, the total, the running total and the
    /// block size.
    /// </summary>
    private void OnFilePartDownloaded(object sender, CryptoFilePartProcessedArgs e, Guid transferID, TransferSpeedTracker transferSpeedTracker, EventHandler<EncryptedFileTransferProgressEventArgs> onDownloadStateUpdated)
    {
      transferSpeedTracker.OnBlockTransfered(e.BytesTransferedInCurrentBlock);

      if (onDownloadStateUpdated != null)
      {
        var args = new EncryptedFileTransferProgressEventArgs(transferID, e.CryptoState.ToString(), e.BytesToTransfer, e.BytesTransferedOverall, e.BytesTransferedInCurrentBlock);
        onDownloadStateUpdated(sender, args);
      }
    }

    private void OnFilePartUploaded(object sender, CryptoFilePartProcessedArgs e, Guid transferID, TransferSpeedTracker transferSpeedTracker, EventHandler<EncryptedFileTransferProgressEventArgs> onUploadStateUpdated)
    {
      transferSpeedTracker.OnBlockTransfered(e.BytesTransferedInCurrentBlock);

      if (onUploadStateUpdated != null)
      {
        var args = new EncryptedFileTransferProgressEventArgs(transferID, e.CryptoState.ToString(), e.BytesToTransfer, e.BytesTransferedOverall, e.BytesTransferedInCurrentBlock);
        onUploadStateUpdated(sender, args);
      }
    }

    /// <summary>
    /// A failed delete, including one racing a removal between the existence check and the delete,
    /// is only logged, so the exception being rethrown by the caller stays the one that propagates.
    /// </summary>
    private void TryDeleteLocalFile(LocalPath localPath)
    {
      if (fileSystem.FileExists(localPath))
      {
        try
        {
          fileSystem.DeleteFile(localPath, false);
        }
        catch (Exception ex)
        {
          Logger.WarnException(ex, "Cannot delete local file '{0}'.", localPath);
        }
      }
    }

    /// <summary>
    /// The entry is registered as NotStarted with zero counts before scheduling, so a
    /// FindFileTransfer right after return finds it, and the progress handler has an entry to
    /// replace. The returned object is a snapshot: later updates store new instances, so callers
    /// must call FindFileTransfer again to see current state.
    /// </summary>
    private FileTransferInfo BeginFileTransfer<TParameters>(FileTransferTask<TParameters> task)
      where TParameters : FileTransferParameters
    {
      // Register file transfer in transfers dictionary
      var transferInfo = new FileTransferInfo(task.Parameters, task.TransferID, FileTransferStatus.NotStarted, 0, 0);
      lock (transfersByID)
        transfersByID[task.TransferID] = transferInfo;

      // Schedule task
      taskScheduler.AddTask(task, DefaultTaskGroupID, TimeSpan.Zero, null, OnFileTransferCompleted<TParameters>);

      return transferInfo;
    }

    void OnFileTransferProgressChanged(object sender, FileTransferProgressEventArgs e)
    {
      lock (transfersByID)
      {
        var transferID = e.TransferID;
        var transfer = transfersByID.GetValueOrDefault(transferID);

        if (transfer != null)
        {
          // Replaces the entry with a new InProgress snapshot. The event's two counts go into the
          // constructor's last two positions, which the completion handler reads back as
          // TotalBytes and TransferedBytes.
          transfersByID[transferID] = new FileTransferInfo(transfer.Parameters, transferID, FileTransferStatus.InProgress, e.BytesToTransfer, e.BytesToTransferOverall);
        }
      }
    }

    void OnFileTransferCompleted<TParameters>(object sender, ScheduleItemCompletedEventArgs e)
      where TParameters : FileTransferParameters
    {
      // The cast holds because BeginFileTransfer registers this handler with the same TParameters
      // as the task it schedules.
      var task = (FileTransferTask<TParameters>) e.ScheduleItem.Task;

      // Update file transfer status
      FileTransferStatus status;
      // Any status other than Success or Failed is reported as Canceled.
      switch (task.Status)
      {
        case Common.Tasks.TaskStatus.Success:
          status = FileTransferStatus.Done;
          break;

        case Common.Tasks.TaskStatus.Failed:
          status = FileTransferStatus.Failed;
          break;

        default:
          status = FileTransferStatus.Canceled;
          break;
      }

      lock (transfersByID)
      {
        var transferID = task.TransferID;
        var transfer = transfersByID.GetValueOrDefault(transferID);

        // Nothing in this class removes entries, so finished transfers stay queryable with their
        // final status and the last counts from progress.
        if (transfer != null)
        {
          transfersByID[transferID] = new FileTransferInfo(transfer.Parameters, transferID, status, transfer.TotalBytes, transfer.TransferedBytes);
        }
      }
    }

    /// <summary>
    /// Shared base for scheduled transfers: it holds the ID that keys transfersByID and adds
    /// ServerPath, LocalPath and TransferID to the task's log messages, with start and finish
    /// logged at Info.
    /// </summary>
    private abstract class FileTransferTask<TParameters> : Sync.Desktop.Core.Common.Tasks.Impl.Task
      where TParameters : FileTransferParameters
    {
      protected FileTransferTask(Logger logger, Guid transferID, TParameters parameters, FileTransferManager transferManager, CancellationToken cancellationToken, EventHandler<FileTransferProgressEventArgs> progressCallback)
        : base (logger, cancellationToken)
      {
        TransferID = transferID;
        Parameters = parameters;
        TransferManager = transferManager;
        ProgressCallback = progressCallback;
      }

      public Guid TransferID { get; private set; }
      public TParameters Parameters { get; private set; }

      protected FileTransferManager TransferManager { get; private set; }

      protected EventHandler<FileTransferProgressEventArgs> ProgressCallback { get; private set; }

      protected override LogLevel StartFinishLogLevel
      {
        get { return LogLevel.Info; }
      }

      protected override IEnumerable<NameValue> GetLogMessageProperties()
      {
        return base.GetLogMessageProperties().Append(
          new NameValue("ServerPath", Parameters.ServerPath), 
          new NameValue("LocalPath", Parameters.LocalPath), 
          new NameValue("TransferID", TransferID.ToUpperString()));
      }
    }

    private class UploadFileTask : FileTransferTask<FileUploadParameters>
    {
      private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

      public UploadFileTask(Guid transferID, FileUploadParameters parameters, FileTransferManager transferManager, CancellationToken cancellationToken, EventHandler<FileTransferProgressEventArgs> progressCallback)
        : base(ClassLogger, transferID, parameters, transferManager, cancellationToken, progressCallback)
      {
      }

      protected override void DoWork()
      {
        // Goes through the same private overload as the synchronous path, so opening, throttling
        // and delete-on-error are the same, and the registry key is used as the transfer ID. The
        // adapter drops the crypto state and block size; ProgressCallback is never null here,
        // because it always contains the registry handler.
        TransferManager.UploadFile(TransferID, Parameters, CancellationToken, (o, e) => ProgressCallback(o, new FileTransferProgressEventArgs(TransferID, e.BytesToTransfer, e.BytesTransferedOverall)));
      }
    }

    private class DownloadFileTask : FileTransferTask<FileDownloadParameters>
    {
      private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

      public DownloadFileTask(Guid transferID, FileDownloadParameters parameters, FileTransferManager transferManager, CancellationToken cancellationToken, EventHandler<FileTransferProgressEventArgs> progressCallback)
        : base(ClassLogger, transferID, parameters, transferManager, cancellationToken, progressCallback)
      {
      }


      protected override void DoWork()
      {
        // The download counterpart: it uses the same adapter and passes the registered TransferID
        // to the private DownloadFile overload.
        TransferManager.DownloadFile(TransferID, Parameters, CancellationToken, (o, e) => ProgressCallback(o, new FileTransferProgressEventArgs(TransferID, e.BytesToTransfer, e.BytesTransferedOverall)));
      }
    }

    private readonly ITaskScheduler taskScheduler;
    private readonly FileTransferPerformanceCounters performanceCounters = new FileTransferPerformanceCounters();
    /// <summary>
    /// Keyed by transfer ID and also used as the lock object for every access.
    /// </summary>
    private readonly Dictionary<Guid, FileTransferInfo> transfersByID = new Dictionary<Guid, FileTransferInfo>();
    /// <summary>
    /// Every upload stream is created from this group, so the configured upload limit is applied
    /// through it.
    /// </summary>
    private readonly ThrottledStreamGroup uploadStreams = new ThrottledStreamGroup();
    private readonly ThrottledStreamGroup downloadStreams = new ThrottledStreamGroup();
    private readonly IFileSystem fileSystem;
  }
}
