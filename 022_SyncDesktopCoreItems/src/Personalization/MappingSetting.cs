/*
 * Immutable record of one mapping between a local path and a server path within a file space,
 * together with its mapping state.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items.Personalization
{
    public sealed class MappingSetting
    {
        public MappingSetting(
            LocalPath localPath,
            ServerPath serverPath,
            ServerPath fileSpacePath,
            MappingState mappingState)
        {
            // The three paths go through Guard.NotNull; mappingState is stored as passed, with no
            // check of its own.
            Guard.NotNull(localPath, "localPath");
            Guard.NotNull(serverPath, "serverPath");
            Guard.NotNull(fileSpacePath, "fileSpacePath");
                        
            this.ServerPath = serverPath;
            this.FileSpacePath = fileSpacePath;
            this.LocalPath = localPath;
            this.MappingState = mappingState;
        }

        public LocalPath LocalPath { get; }

        public ServerPath ServerPath { get; }

        public ServerPath FileSpacePath { get; }

        public MappingState MappingState { get; }
    }
}
