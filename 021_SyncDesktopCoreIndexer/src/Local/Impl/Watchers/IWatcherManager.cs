using System;

namespace Sync.Desktop.Core.Indexer.Local.Impl.Watchers {
    /// <summary>
    /// Описывает интерфейс управления наблюдателями.
    /// </summary>
    public interface IWatcherManager {
        /// <summary>
        /// Событие события наблюдателей.
        /// </summary>
        event EventHandler<WatcherEventArgs> WatcherEvent;

        /// <summary>
        /// Событие пропуска событий.
        /// </summary>
        event EventHandler WatcherEventsMissed;

        /// <summary>
        /// Установка списка наблюдателей.
        /// </summary>
        /// <param name="watchedPaths">Список папок для мониторинга.</param>
        /// <param name="ignoredPaths">Список папок для игнорирования.</param>
        void SetWatchers(string[] watchedPaths, string[] ignoredPaths);

        /// <summary>
        /// Добавление дополнительных наблюдяетелей.
        /// </summary>
        /// <param name="watchedPaths"> Список папок для мониторинга.</param>
        void AddWatchers(string[] watchedPaths);

        /// <summary>
        /// Удаление наблюдателей.
        /// </summary>
        /// <param name="watchedPaths">Список папок для мониторинга.</param>
        void RemoveWatchers(string[] watchedPaths);
    }
}
