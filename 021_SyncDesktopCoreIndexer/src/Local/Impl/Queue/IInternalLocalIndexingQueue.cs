using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Diagnostics;
using Sync.Desktop.Core.Items.Indexing;

namespace Sync.Desktop.Core.Indexer.Local.Impl.Queue
{
    /// <summary>
    /// Очередь событий файловой системы для внутреннего использования.
    /// </summary>
    public interface IInternalLocalIndexingQueue : ILocalIndexingRequestQueue, IDiagnosticStateProvider
    {
        /// <summary>
        /// Берет из очереди задачу на обработку.       
        /// Не блокируется для ожидания значения. Возвращает null, если влида запросов отсутствует.
        /// </summary>
        LocalIndexingRequest TryDequeue();

        /// <summary>
        /// Удаляет и возвращает запросы по указанному пути из очереди (исключая лишние запросы).
        /// </summary>
        LocalIndexingRequest[] ExtractRequestsForPath(LocalPath localPath);
    }
}
