/*
 * Repository commands over spool file records. Each command captures its arguments when built and
 * makes one repository call in Execute (update crypto state, delete or save), passing along the
 * optional transaction. The abstract base holds the repository that every command calls.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.Repository;

namespace Sync.Desktop.Core.Engine.Impl.Spooling.Impl
{
    internal class UpdateStateSpoolRepositoryCommand : SpoolRepositoryCommand
    {
        private readonly Guid fileID;
        private readonly string cryptoTransformState;

        public UpdateStateSpoolRepositoryCommand(ISpoolFileInfoRepository repository, Guid fileID, string cryptoTransformState)
            : base(repository)
        {
            Guard.NotNull(repository, "repository");
            Guard.NotNullOrEmpty(cryptoTransformState, "cryptoTransformState");
            // Guid.Empty is rejected, so the command always refers to a concrete file record.
            Guard.Requires(fileID != Guid.Empty, "fileID", "itemID != Guid.Empty");

            this.fileID = fileID;
            this.cryptoTransformState = cryptoTransformState;
        }

        /// <summary>
        /// The transaction, null by default, is handed to the repository as given.
        /// </summary>
        public override void Execute(ITransactionAdapter transaction = null)
        {
            Repository.UpdateCryptoTransformState(fileID, cryptoTransformState, transaction);
        }

        /// <summary>
        /// The text shows the command kind and file id but not the state value, for example
        /// "UpdateState: " followed by the Guid.
        /// </summary>
        public override String ToString()
        {
            return String.Format("UpdateState: {0}", fileID);
        }
    }

    internal class DeleteSpoolFileRepositoryCommand : SpoolRepositoryCommand
    {
        private readonly Guid fileID;

        public DeleteSpoolFileRepositoryCommand(ISpoolFileInfoRepository repository, Guid fileID)
            : base(repository)
        {
            Guard.NotNull(repository, "repository");
            // As in the state command, Guid.Empty is rejected before the id is stored.
            Guard.Requires(fileID != Guid.Empty, "fileID", "itemID != Guid.Empty");

            this.fileID = fileID;
        }

        public override void Execute(ITransactionAdapter transaction = null)
        {
            Repository.Delete(fileID, transaction);
        }

        public override String ToString()
        {
            return String.Format("Delete: {0}", fileID);
        }
    }

    internal class SaveSpoolFileRepositoryCommand : SpoolRepositoryCommand
    {
        private readonly SpoolFileInfo spoolFile;

        /// <summary>
        /// Only the spool file is checked here; the repository is checked by the base constructor,
        /// which runs first.
        /// </summary>
        public SaveSpoolFileRepositoryCommand(ISpoolFileInfoRepository repository, SpoolFileInfo spoolFile) : base(repository)
        {
            Guard.NotNull(spoolFile, "spoolFile");
            this.spoolFile = spoolFile;
        }

        public override void Execute(ITransactionAdapter transaction = null)
        {
            Repository.Save(spoolFile, transaction);
        }

        public override String ToString()
        {
            // The record's text comes from SpoolFileInfo.ToString.
            return String.Format("Save: {0}", spoolFile);
        }
    }

    /// <summary>
    /// Stores the repository for subclasses after a null check and leaves Execute to them.
    /// </summary>
    internal abstract class SpoolRepositoryCommand : IRepositoryCommand
    {
        protected SpoolRepositoryCommand(ISpoolFileInfoRepository repository)
        {
            Guard.NotNull(repository, "repository");
            Repository = repository;
        }

        protected ISpoolFileInfoRepository Repository { get; private set; }

        public abstract void Execute(ITransactionAdapter transaction = null);
    }
}
