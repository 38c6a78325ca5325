using System.Threading;

namespace Sync.Desktop.Core.Indexer.Server.Impl.SubTasks {
    /// <summary>
    /// Задача серверного индексатора.
    /// </summary>
    public interface IServerIndexingSubTask {
        /// <summary>
        /// Запуск задачи.
        /// </summary>
        /// <param name="cancellationToken">Объект отмены задачи.</param>
        /// <returns>Результат задачи.</returns>
        bool Run(CancellationToken cancellationToken);
    }
}
