/*
 * Extends mapping lookup with calls that add, remove, prepare or mark for removal a
 * local-to-server mapping, and raises events when a mapping changes or is removed; removal marking
 * accepts either the local or the server path.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Events;

namespace Sync.Desktop.Core.Items
{
    public interface IMappingManager : IMappingProvider
    {
        event EventHandler<MappingChangedEventArgs> MappingChanged;
        event EventHandler<MappingRemovedEventArgs> MappingRemoved;

        void AddMapping(LocalPath localPath, ServerPath effectiveFolderPath);
        void RemoveMapping(LocalPath localPath);
        void MarkMappingForRemoval(LocalPath localPath);
        void MarkMappingForRemoval(ServerPath serverPath);
        void MarkMappingAsPrepared(LocalPath localPath);
    }
}
