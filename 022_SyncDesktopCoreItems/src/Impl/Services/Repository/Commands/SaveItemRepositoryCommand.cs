/*
 * Holds one ItemDto and saves it through the repository when Execute runs, optionally within a
 * transaction.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Repository;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Commands
{
    internal class SaveItemRepositoryCommand : ItemRepositoryCommand
    {
        private readonly ItemDto item;

        public SaveItemRepositoryCommand(IItemRepository repository, ItemDto item)
            : base(repository)
        {
            // A null item is rejected at construction, so Execute and ToString always have a DTO
            // to work with.
            Guard.NotNull(item, "item");

            this.item = item;
        }

        public override void Execute(ITransactionAdapter transaction = null)
        {
            this.Repository.SaveItem(item, transaction);
        }

        public override string ToString()
        {
            // The description relies on ItemDto's own ToString.
            return string.Format("Save: {0}", item);
        }
    }
}
