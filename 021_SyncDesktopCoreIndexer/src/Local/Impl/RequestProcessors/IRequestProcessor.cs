using System.Threading;
using Sync.Desktop.Core.Items.Indexing;

namespace Sync.Desktop.Core.Indexer.Local.Impl.RequestProcessors
{
    /// <summary>
    /// Интерфейс процессора запросов индексатора.
    /// </summary>
    public interface IRequestProcessor
    {
        /// <summary>
        /// Проверка, может ли процессор обработать запрос.
        /// </summary>
        bool CanProcess(LocalIndexingRequest request);

        /// <summary>
        /// Обработка запроса.
        /// </summary>
        void ProcessRequest(LocalIndexingRequest request, CancellationToken cancellationToken);
    }
}
