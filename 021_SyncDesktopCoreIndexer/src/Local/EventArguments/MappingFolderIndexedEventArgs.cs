using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Indexer.Local.EventArguments {
    /// <summary>
    /// Объект события для сканирования папки отображения.
    /// </summary>
    public class MappingFolderIndexedEventArgs : EventArgs {
        /// <summary>
        /// Создает объект со события со значением события.
        /// </summary>  
        public MappingFolderIndexedEventArgs(LocalPath localPath) {

            Guard.NotNull(localPath, "localPath");

            LocalPath = localPath;
        }

        /// <summary>
        /// Путь отображения.
        /// </summary>
        public LocalPath LocalPath { get; private set; }
    }
}
