using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    /// <summary>Represents a conflict between file's hash and hash in conflict file.</summary>
    internal class VersionConflict
    {
		/// <summary>Initializes a new instance of the <see cref="VersionConflict"/> class.</summary>
		/// <param name="localFileHash">Local file hash.</param>
		public VersionConflict(Sync.Common.Entities.FileSystem.FileHash localFileHash)
        {
            Guard.NotNull(localFileHash, "localFileHash");

            LocalFileHash = localFileHash;
        }

        public Sync.Common.Entities.FileSystem.FileHash LocalFileHash { get; private set; }

        public bool IsResolved { get; private set; }

        public void Resolve(Sync.Common.Entities.FileSystem.FileHash conflictFileHash)
        {
            Guard.NotNull(conflictFileHash, "conflictFileHash");

            // already resolved
            if (IsResolved)
            {
                throw new ItemException("Conflict is already resolved.");
            }

            // hashes don't match
            if (conflictFileHash != LocalFileHash)
            {
                throw new ItemException("Hashes do not match.");
            }

            IsResolved = true;
        }
    }
}
