/*
 * Keys a file's client state by item ID together with the local and server paths it was recorded
 * with, so two keys match only when all three agree. Hashing uses the ID alone.
 */
using System;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Storage.Items
{
    /// <summary>The key of a file's client state: the item and the paths it had when the state was taken.</summary>
    public sealed class ClientFileInfoKey : IEquatable<ClientFileInfoKey>
    {
        public ClientFileInfoKey(Guid id, LocalPath localPath, ServerPath serverPath)
        {
            ID = id;
            LocalPath = localPath;
            ServerPath = serverPath;
        }

        public Guid ID { get; private set; }

        public LocalPath LocalPath { get; private set; }

        public ServerPath ServerPath { get; private set; }

        public bool Equals(ClientFileInfoKey other)
        {
            // The two-argument Equals treats two null paths as equal.
            return other != null && ID == other.ID && Equals(LocalPath, other.LocalPath) && Equals(ServerPath, other.ServerPath);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ClientFileInfoKey);
        }

        public override int GetHashCode()
        {
            // Consistent with Equals, since equal keys always share an ID. Keys for one item with
            // different paths collide here but still compare unequal.
            return ID.GetHashCode();
        }

        public override string ToString() => $"ID: {ID}, LocalPath: '{LocalPath}', ServerPath: '{ServerPath}'";
    }
}
