using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl.Tasks
{
    /// <summary>
    ///     Defines base class for file transfering task.
    /// </summary>
    public abstract class FileTransferTask : ItemTask<Items.IFile, FileDto>
    {
        /// <summary>
        ///     Initializes a new instance of <see cref="FileTransferTask"/> class. 
        /// </summary>
        /// <param name="logger">Value of <see cref="P:Sync.Desktop.Core.Common.Tasks.Impl.Task.Logger"/> property.</param>
        /// <param name="file">Item to transfer.</param>
        /// <param name="itemState">Value of the <c>ItemState</c> property.</param>
        /// <param name="itemManager">Value of the <c>ItemManager</c> property.</param>
        /// <param name="fileTransferHistoryManager">Value of <see cref="FileTransferHistoryManager"/> property.</param>
        protected FileTransferTask(Logger logger, FileDto file, ItemState itemState, Items.IItemManager itemManager, IFileTransferHistoryManager fileTransferHistoryManager)
            : base(logger, file, itemState, itemManager)
        {
            Guard.NotNull(fileTransferHistoryManager, nameof(fileTransferHistoryManager));

            FileTransferHistoryManager = fileTransferHistoryManager;
        }

        /// <summary>
        ///     Gets file transfer state.
        /// </summary>
        public TransferState TransferState { get; private set; }

        /// <summary>
        /// Gets instance of <see cref="IFileTransferHistoryManager"/> attached to task with which the task is able to update file transfer history.
        /// </summary>
        protected IFileTransferHistoryManager FileTransferHistoryManager { get; private set; }

        public override string ToString()
        {
            return base.ToString() + ", " +
                string.Format("BytesToTransfer: {0}, ", TransferState.TotalBytes) +
                string.Format("BytesTransferredOverall: {0}", TransferState.TransferredBytes);
        }

        public abstract FileTransferType FileTransferType { get; }

        /// <summary>
        /// Sets the transfer state.
        /// </summary>
        /// <param name="transferState">Transfer state to be set.</param>
        protected virtual void SetTransferState(TransferState transferState)
        {
            TransferState = transferState;
        }
    }
}
