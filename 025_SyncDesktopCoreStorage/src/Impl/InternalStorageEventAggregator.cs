using System;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;

namespace Sync.Desktop.Core.Storage.Impl
{
    /// <summary>
    /// Aggregates <see cref="InternalStorageEvent"/>s from storage managers.
    /// </summary>
    public class InternalStorageEventAggregator : IInternalStorageEventSource
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalStorageEventAggregator" /> class.
        /// </summary>
        /// <param name="fileManager">The file manager.</param>
        /// <param name="fileTransferManager">The file transfer manager.</param>
        /// <param name="sharingManager">The sharing manager.</param>
        public InternalStorageEventAggregator(IFileManager fileManager, IFileTransferManager fileTransferManager, ISharingManager sharingManager)
        {
            Guard.NotNull(fileManager, "fileManager");
            Guard.NotNull(fileTransferManager, "fileTransferManager");
            Guard.NotNull(sharingManager, "sharingManager");
            //
            AddSource(fileManager);
            AddSource(fileTransferManager);
            AddSource(sharingManager);
        }

        #endregion

        #region IInternalStorageEventSource implementation

        /// <summary>
        /// Raised for each storage event that is processed by any of the registered <see cref="IInternalStorageEventSource"/>s.
        /// </summary>
        public event EventHandler<InternalStorageEventArgs> InternalStorageEvent;

        #endregion

        #region Methods

        private void AddSource(IInternalStorageEventSource source)
        {
            source.InternalStorageEvent += PropagateEvent;
        }

        private void PropagateEvent(object sender, InternalStorageEventArgs e)
        {
            sender.RaiseEvent(InternalStorageEvent, e);
        }
        #endregion
    }
}
