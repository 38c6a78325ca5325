using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Indexer.Server {
    /// <summary>
    /// Обработчик команд от сервера.
    /// </summary>
    public interface IClientCommandProcessor {
        /// <summary>
        /// Запрос на отправку диагностической информации от сервера.
        /// </summary>
        void TrySendServerRequestedDiagnosticReport();

        /// <summary>
        /// Попытка переотправить файл с сервером.
        /// </summary>
        /// <param name="serverPath">Путь к файлу.</param>
        void TryReuploadFile(ServerPath serverPath);
    }
}
