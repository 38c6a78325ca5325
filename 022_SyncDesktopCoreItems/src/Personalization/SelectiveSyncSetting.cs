/*
 * Immutable selective sync choice for one server path within a file space: whether that path is
 * synced.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items.Personalization
{
    public sealed class SelectiveSyncSetting
    {
        public SelectiveSyncSetting(
            ServerPath serverPath,
            ServerPath fileSpacePath,
            SelectiveSyncState selectiveSyncState)
        {
            // Both paths go through Guard.NotNull; the state is stored as given.
            Guard.NotNull(serverPath, "serverPath");
            Guard.NotNull(fileSpacePath, "fileSpacePath");

            this.ServerPath = serverPath;
            this.FileSpacePath = fileSpacePath;
            this.SelectiveSyncState = selectiveSyncState;
        }

        public ServerPath ServerPath { get; }

        public ServerPath FileSpacePath { get; }

        public SelectiveSyncState SelectiveSyncState { get; }

        /// <summary>
        /// Formats all three values on one line, as in "Path: /a, Filespace: /fs, State: Enabled".
        /// </summary>
        public override string ToString()
        {
            return
                $"Path: {this.ServerPath}, Filespace: {this.FileSpacePath}, State: {this.SelectiveSyncState}";
        }
    }
}
