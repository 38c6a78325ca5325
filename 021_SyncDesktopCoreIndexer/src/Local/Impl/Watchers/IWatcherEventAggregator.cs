using System;

namespace Sync.Desktop.Core.Indexer.Local.Impl.Watchers
{
    /// <summary>
    /// Агрегатор событий слежения.
    /// </summary>  
    public interface IWatcherEventAggregator
    {
        /// <summary>
        /// Событие слежения.
        /// </summary>  
        event EventHandler<WatcherEventArgs> AggregatedWatcherEvent;

        /// <summary>
        /// Добавление события слежения.
        /// </summary>  
        void OnWatcherEvent(WatcherEventArgs watcherEvent);
    }
}
