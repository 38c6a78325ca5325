using Sync.Common.Entities.Events.FileSpace;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Indexer.Server.Impl {
    /// <summary>
    /// Процессор событий от сервера.
    /// </summary>
    public interface IStorageEventProcessor {
        /// <summary>
        /// Обрабатывает событие от сервера.
        /// </summary>
        void ProcessEvent(ServerFileSpaceEvent storageEvent, ServerPath fileSpacePath);
    }
}
