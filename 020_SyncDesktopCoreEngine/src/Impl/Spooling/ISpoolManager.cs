/*
 * Keeps spool file records keyed by file ID. The repository lists, saves and deletes records and
 * updates their crypto transform state, optionally inside a caller's transaction. The manager
 * offers find, ensure, crypto-state update and delete operations on the same records.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.Repository;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Engine.Impl.Spooling.Impl;

namespace Sync.Desktop.Core.Engine.Impl.Spooling
{
    public interface ISpoolFileInfoRepository : IDbTransactionFactory
    {
        string DisplayName { get; }

        /// <summary>
        /// The caller passes the factory used to build the returned records.
        /// </summary>
        IEnumerable<SpoolFileInfo> GetAll( SpoolFileInfoFactory factory );

        /// <summary>
        /// The transaction defaults to null, so callers may leave it out.
        /// </summary>
        void Save( SpoolFileInfo spoolFileInfo, ITransactionAdapter transaction = null );
        void Delete( Guid fileID, ITransactionAdapter transaction = null );


        void UpdateCryptoTransformState( Guid fileID, string newCryptoTransformState, ITransactionAdapter transaction = null );
    }


    public interface ISpoolManager
    {
        SpoolFileInfo FindSpoolFileInfo(Guid fileId);

        SpoolFileInfo EnsureSpoolFileInfo(
            Guid fileID,
            FileTransferType transferType,
            FileHash sourceHash,
            LocalPath spoolStoragePath);

        SpoolFileInfo UpdateSpoolFileCryptoState(Guid fileID, string cryptoTransformState);

        bool DeleteSpoolFile(Guid fileID);
    }
}
