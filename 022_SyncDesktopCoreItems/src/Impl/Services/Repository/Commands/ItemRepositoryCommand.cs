/*
 * Abstract base for deferred repository commands: each subclass stores its arguments at
 * construction and calls one IItemRepository method in Execute, passing the optional transaction
 * along.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Repository;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Commands
{
    internal abstract class ItemRepositoryCommand : IRepositoryCommand
    {
        public abstract void Execute(ITransactionAdapter transaction = null);
        
        protected ItemRepositoryCommand(IItemRepository repository)
        {
            // Checking for null once here lets every subclass use Repository without testing it.
            Guard.NotNull(repository, "repository");
            
            Repository = repository;
        }

        protected IItemRepository Repository { get; private set; }
    }
}
