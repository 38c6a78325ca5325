/*
 * Builds SpoolFileInfo objects after checking the hash and storage path with Guard.NotNull. The
 * repository's GetAll uses the five-argument overload to rebuild stored rows.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using NLog;
using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Core.Engine.Impl.Spooling.Impl
{
    /// <summary>
    ///     Resposible for Creation of SpollFileInfo
    /// </summary>
    public sealed class SpoolFileInfoFactory
    {
        /// <summary>
        /// Makes an entry without crypto state. fileID and transferType are passed on unchecked.
        /// </summary>
        public SpoolFileInfo Create(Guid fileID, FileTransferType transferType, FileHash sourceHash, LocalPath spoolStoragePath)
        {
            Guard.NotNull(sourceHash, "sourceHash");
            Guard.NotNull(spoolStoragePath, "spoolStoragePath");
            return new SpoolFileInfo(fileID, transferType, sourceHash, spoolStoragePath);
        }

        /// <summary>
        /// Takes cryptoState before spoolStoragePath, but passes them to the constructor in the
        /// reverse order.
        /// </summary>
        public SpoolFileInfo Create(Guid fileID, FileTransferType transferType, FileHash sourceHash, string cryptoState, LocalPath spoolStoragePath)
        {
            Guard.NotNull(sourceHash, "sourceHash");
            Guard.NotNull(spoolStoragePath, "spoolStoragePath");
            return new SpoolFileInfo(fileID, transferType, sourceHash, spoolStoragePath, cryptoState);
        }
    }
}
