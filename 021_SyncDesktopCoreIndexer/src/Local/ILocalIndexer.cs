using System;
using Sync.Desktop.Core.Indexer.Local.EventArguments;

namespace Sync.Desktop.Core.Indexer.Local {
    /// <summary>
    /// Индексатор файловой системы для локальных изменений.
    /// </summary>
    public interface ILocalIndexer {
        /// <summary>
        /// Событие для действий по сканированию корневых каталогов.
        /// </summary>  
        event EventHandler<MappingFolderIndexedEventArgs> MappedFolderIndexed;

        /// <summary>
        /// Сканирование корневых каталогов выполнено.
        /// </summary>
        bool AllMappedFoldersAreIndexed { get; }

        /// <summary>
        /// Выполняется полное сканирование.
        /// </summary>
        bool IsFullScanInProgress { get; }

        /// <summary>
        /// Выполняется индексирование.
        /// </summary>
        bool IsIndexingInProgress { get; }
    }
}
