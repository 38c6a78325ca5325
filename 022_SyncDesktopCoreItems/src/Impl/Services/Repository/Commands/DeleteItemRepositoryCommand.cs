/*
 * Records the deletion of a single item by ID so it can run later against the repository, either
 * inside a caller's transaction or without one.
 */
using System;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Repository;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Commands
{
    internal class DeleteItemRepositoryCommand : ItemRepositoryCommand
    {
        private readonly Guid itemID;

        public DeleteItemRepositoryCommand(IItemRepository repository, Guid itemID) : base(repository)
        {
            // Because an empty ID is rejected here, Execute never passes Guid.Empty to the
            // repository.
            Guard.Requires(itemID != Guid.Empty, "itemID", "itemID != Guid.Empty");

            this.itemID = itemID;
        }

        public override void Execute(ITransactionAdapter transaction = null)
        {
            // The repository's delete takes a batch, so the single ID is wrapped in a one-element
            // array.
            this.Repository.DeleteItems(new[] {itemID}, transaction);
        }

        public override string ToString()
        {
            return string.Format("Delete: {0}", itemID);
        }
    }
}
