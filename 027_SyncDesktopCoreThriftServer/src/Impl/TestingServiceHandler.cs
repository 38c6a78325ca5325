namespace Sync.Desktop.Core.Thrift.Server.Impl {
    #region using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Common;
    using Common.Gen;
    using Items;
    using Sync.Common.Contracts;

    #endregion

    /// <summary>
    /// Provides methods that enable testing the Desktop itself. All methods in this class are called by automated tests.
    /// </summary>
    public class TestingServiceHandler : ServiceHandlerBase, ITestingServiceHandler {
        #region Fields

        private readonly IItemManager itemManager;

        #endregion

        #region Construction

        public TestingServiceHandler(IItemManager itemManager) {
            Guard.NotNull(itemManager, "itemManager");

            this.itemManager = itemManager;
        }

        #endregion

        #region ITestingServiceHandler Members

        /// <summary>
        /// Simulates a situation when an unhandled exception happens on the Desktop.
        /// </summary>
        public void emulateUnhandledException() {
            Invoke(
                () => {
                    // Throw the exception on a thread-pool thread so that nothing handles it.
                    ThreadPool.QueueUserWorkItem(state => { throw new InvalidOperationException("Emulated exception"); });
                });
        }

        public List<FilespaceInfo> getFilespaces() {
            // NOTE: This method doesn't have to call a synchronized method on the service because it works with immutable state. That's why avoiding the context switch improves performance,
            // The context switch is useful for reading and writing mutable state in a thread-safe manner only (e.g. writing a status field and then doing something).
            var result = new List<FilespaceInfo> {};
            var userFilespace = itemManager.GetCurrentUserFileSpace();
            result.Add(new FilespaceInfo {ServerPath = userFilespace.ServerFileSpacePath.ToString(), Revision = userFilespace.FileSpaceServerRevision.GetValueOrDefault()});
            var linkedFolders = itemManager.GetLinkedFolders();
            result.AddRange(linkedFolders.Select(x => new FilespaceInfo {ServerPath = x.ServerFileSpacePath.ToString(), Revision = x.FileSpaceServerRevision.GetValueOrDefault()}));
            return result;
        }

        #endregion
    }
}
