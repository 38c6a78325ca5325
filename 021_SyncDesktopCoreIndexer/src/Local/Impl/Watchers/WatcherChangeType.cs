namespace Sync.Desktop.Core.Indexer.Local.Impl.Watchers {
    /// <summary>
    /// Тип изменения файловой системы.
    /// </summary>
    public enum WatcherChangeType : int {
        /// <summary>
        ///  Создание.
        /// </summary>
        Created = 0,

        /// <summary>
        /// Удаление.
        /// </summary>
        Deleted = 1,

        /// <summary>
        /// Изменение.
        /// </summary>
        Changed = 2,

        /// <summary>
        /// Перемещение или переименование.
        /// </summary>
        Renamed = 3,

        /// <summary>
        ///  Изменения в поддиректориях.
        /// </summary>
        SubTreeChanged = 4
    }
}
