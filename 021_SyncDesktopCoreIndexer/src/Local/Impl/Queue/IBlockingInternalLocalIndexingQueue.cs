using System.Threading;
using Sync.Desktop.Core.Items.Indexing;

namespace Sync.Desktop.Core.Indexer.Local.Impl.Queue
{
    /// <summary>
    /// Очередь событий файловой системы с блокирующейся операцией получения.
    /// </summary>
    public interface IBlockingInternalLocalIndexingQueue : IInternalLocalIndexingQueue, ILocalIndexingRequestQueue
    {
        /// <summary>
        /// Извлекает задачу на сканирование из очереди. Если очередь пуста - блокирует поток.
        /// </summary>
        /// <returns>Блок сканирования.</returns>
        LocalIndexingRequest Dequeue(CancellationToken token);
    }
}
