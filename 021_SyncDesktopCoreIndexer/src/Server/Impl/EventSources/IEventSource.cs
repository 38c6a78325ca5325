using Sync.Server.WebServices.StorageService.Client;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using System;

namespace Sync.Desktop.Core.Indexer.Server.Impl.EventSources
{
    /// <summary>
    /// Интерфейс источника собитый серверного индексатора.
    /// </summary>
    public interface IEventSource : IDisposable
    {
        /// <summary>
        /// Источник готов к работе.
        /// </summary>
        bool IsReady { get; }

        /// <summary>
        /// Получение событий сервера.
        /// </summary>
        /// <param name="fileSpaceRevisions">Ревизии FileSpace'ов на клиенте.</param>
        /// <param name="organizationRevision">Ревизия организации на клиенте.</param>
        /// <param name="policyRevision">Ревизия политики на клиенте.</param>
        /// <returns>Ответ с событиями сервера.</returns>
        ServerEventsResponse GetEvents(FileSpaceRevision[] fileSpaceRevisions,
            long organizationRevision, long policyRevision);
    }
}
