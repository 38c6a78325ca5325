using System;

namespace Sync.Desktop.Core.Indexer.Server {
    /// <summary>
    /// Серверный индексатор.
    /// </summary>
    public interface IServerIndexer {
        /// <summary>
        /// Событие успешного выполнения.
        /// </summary>
        event EventHandler Succeeded;

        /// <summary>
        /// Событие неуспешного выполнения.
        /// </summary>
        event EventHandler Failed;

        /// <summary>
        /// Событие - некорректые учетные данные.
        /// </summary>
        event EventHandler InvalidCredentials;

        /// <summary>
        /// Событие сброса файловой системы клиента.
        /// </summary>
        event EventHandler ClientResetRequested;

        /// <summary>
        /// Событие удаления файловой системы клиента.
        /// </summary>
        event EventHandler ClientWipeRequested;

        /// <summary>
        /// Инициализация серверного индексатора.
        /// </summary>
        void Initialize(bool enablePollingEventSource, bool enableMessageBusEventSource,
                        TimeSpan? eventPollingPeriod);
    }
}
