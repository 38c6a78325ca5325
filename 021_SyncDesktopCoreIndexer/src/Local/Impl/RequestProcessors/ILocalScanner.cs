namespace Sync.Desktop.Core.Indexer.Local.Impl.RequestProcessors
{
    /// <summary>
    /// Сканер локальной файловой системы.
    /// </summary>
    internal interface ILocalScanner
    {
        /// <summary>
        /// Выполняется полное сканирование.
        /// </summary>
        bool IsFullScanInProgress { get; }
    }
}
